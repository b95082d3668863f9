/*
 * Job position entity with name, code, status, order and tenant over the audit fields; Position
 * closes it over User.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>职位</summary>
public class Position<TUser> : AuditEntity<TUser>
{
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Name { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Code { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual BaseStatus Status { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual int OrderNo { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Remark { get; set; }
    /// <summary>
    /// Set on insert by the write hook when a user is present, and kept out of updates.
    /// </summary>
    [SugarColumn(DefaultValue = "0", IsOnlyIgnoreUpdate = true)] public virtual long TenantId { get; set; }
}

/// <summary>职位</summary>
public class Position : Position<User>
{
}
