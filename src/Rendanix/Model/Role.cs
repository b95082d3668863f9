/*
 * Maps the role record for SqlSugar, with code-first column lengths and defaults. The generic
 * parameter only feeds the audit base, and the non-generic Role fixes it to User.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>角色</summary>
public class Role<TUser> : AuditEntity<TUser>
{
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Name { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Code { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual int OrderNo { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Remark { get; set; }
    /// <summary>
    /// IsOnlyIgnoreUpdate leaves TenantId out of SqlSugar updates, so the column is written only on
    /// insert.
    /// </summary>
    [SugarColumn(DefaultValue = "0", IsOnlyIgnoreUpdate = true)] public virtual long TenantId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual DataScope DataScope { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual BaseStatus Status { get; set; }
}

/// <summary>角色</summary>
public class Role : Role<User>
{
}
