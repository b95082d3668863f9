/*
 * Declares attributes for entity metadata: a system-table marker, the source column for a
 * retrieval code, and a foreign-key description. The foreign-key types sit in the System
 * namespace, so they resolve without an extra using.
 */
namespace Rendanix.Model
{
    /// <summary>系统表标记</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SysTableAttribute : Attribute
    {
    }

    /// <summary>检索码来源列</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RetrievalAttribute : Attribute
    {
        public RetrievalAttribute(string column) => Column = column;

        public string Column { get; }
    }
}

namespace System
{
    /// <summary>外键规则</summary>
    public enum ForeignKeyRule
    {
        NoAction = 0,
        Restrict = 1
    }

    /// <summary>外键：所指的表与列</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(string table, string column)
        {
            Table = table;
            Column = column;
        }

        public string Table { get; }
        public string Column { get; }
        /// <summary>
        /// Update and Delete are NoAction (0) unless set.
        /// </summary>
        public ForeignKeyRule Update { get; set; }
        public ForeignKeyRule Delete { get; set; }
        public bool IsCheck { get; set; }
        public bool IsReplication { get; set; }
    }
}
