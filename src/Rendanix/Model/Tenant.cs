/*
 * Maps the tenant record for SqlSugar: host, database connection and type, tenant type, territory,
 * ordering and status. OrgId and UserId are plain long columns with no navigation properties, and
 * unlike Role and User the record has no TenantId column.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>租户</summary>
public class Tenant<TUser> : AuditEntity<TUser>
{
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Host { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string Connection { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string ConfigId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual TenantType TenantType { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual DatabaseType DbType { get; set; }
    /// <summary>
    /// CodeFirst_BigString makes SqlSugar code-first create the provider's large text type, so this
    /// column has no fixed length like the 256 given to Connection.
    /// </summary>
    [SugarColumn(DefaultValue = "", ColumnDataType = StaticConfig.CodeFirst_BigString)] public virtual string SlaveConnections { get; set; }
    [SugarColumn(DefaultValue = "")] public virtual string SSIC { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual InstitutionalTerritory InstitutionalTerritory { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual int OrderNo { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Remark { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual BaseStatus Status { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long OrgId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long UserId { get; set; }
}
