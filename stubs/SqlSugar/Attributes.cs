// Stand-in for the SqlSugar ORM: the mapping attributes and enums the entities use.
namespace SqlSugar;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class SugarTable : Attribute
{
    public SugarTable(string tableName) => TableName = tableName;
    public SugarTable(string tableName, string tableDescription) : this(tableName) => TableDescription = tableDescription;
    public string TableName { get; set; }
    public string TableDescription { get; set; }
}

[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public class SugarColumn : Attribute
{
    /// <summary>
    /// SugarColumn here has only these properties; the library's attribute also has others, such as
    /// ColumnName, IsIdentity and IsNullable.
    /// </summary>
    public string ColumnDescription { get; set; }
    public string DefaultValue { get; set; }
    public int Length { get; set; }
    public int DecimalDigits { get; set; }
    public string ColumnDataType { get; set; }
    public bool IsPrimaryKey { get; set; }
    public bool IsIgnore { get; set; }
    public bool IsOnlyIgnoreUpdate { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public class SugarIndex : Attribute
{
    public SugarIndex(string indexName, string field, OrderByType order, bool isUnique = false)
        : this(indexName, new[] { (field, order) }, isUnique) { }
    public SugarIndex(string indexName, string f1, OrderByType o1, string f2, OrderByType o2, bool isUnique = false)
        : this(indexName, new[] { (f1, o1), (f2, o2) }, isUnique) { }
    public SugarIndex(string indexName, string f1, OrderByType o1, string f2, OrderByType o2, string f3, OrderByType o3, bool isUnique = false)
        : this(indexName, new[] { (f1, o1), (f2, o2), (f3, o3) }, isUnique) { }
    private SugarIndex(string indexName, (string, OrderByType)[] fields, bool isUnique)
    {
        IndexName = indexName;
        IndexFields = fields.ToDictionary(f => f.Item1, f => f.Item2);
        IsUnique = isUnique;
    }
    public string IndexName { get; set; }
    public Dictionary<string, OrderByType> IndexFields { get; set; }
    public bool IsUnique { get; set; }
}

/// <summary>
/// Only OneToOne is defined here; the library's NavigateType also has OneToMany, ManyToOne and
/// ManyToMany.
/// </summary>
public enum NavigateType { OneToOne = 1 }

[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public class Navigate : Attribute
{
    public Navigate(NavigateType navigatorType, string name)
    {
        NavigatorType = navigatorType;
        Name = name;
    }
    public NavigateType NavigatorType { get; }
    /// <summary>The foreign key property on this entity (OneToOne).</summary>
    public string Name { get; }
}

public enum OrderByType { Asc = 0, Desc = 1 }

/// <summary>The kind of database a connection names; every kind is served by the same in-memory store.</summary>
public enum DbType { MySql = 0, SqlServer = 1, Sqlite = 2, Oracle = 3, PostgreSQL = 4, Dm = 5, Kdbndp = 6, Oscar = 7, MySqlConnector = 8, Access = 9 }

public static class StaticConfig
{
    public const string CodeFirst_BigString = "varcharmax";
}
