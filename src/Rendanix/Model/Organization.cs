/*
 * Organization entity forming a tree through ParentId. It adds code, hospital level, director,
 * tenant and sync flag on top of the audit fields. Organization closes the generic form over
 * itself and User.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>机构</summary>
public class Organization<TOrg, TUser> : AuditEntity<TUser>
{
    [SugarColumn(DefaultValue = "0")] public virtual long ParentId { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Name { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Code { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual HospitalLevel Level { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Type { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long DirectorId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual int OrderNo { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Remark { get; set; }
    /// <summary>
    /// The write hook fills TenantId on insert while it is 0 and a user is present; updates never
    /// change it.
    /// </summary>
    [SugarColumn(DefaultValue = "0", IsOnlyIgnoreUpdate = true)] public virtual long TenantId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual bool IsSynchronous { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual BaseStatus Status { get; set; }
    /// <summary>
    /// Not stored; DirectorId is the persisted link, and this holds the user only when code assigns
    /// it.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual TUser Director { get; set; }
    /// <summary>
    /// Not stored; filled in memory when code builds the tree.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual IEnumerable<TOrg> Children { get; set; }

    /// <summary>是否禁用（不存库）</summary>
    [SugarColumn(IsIgnore = true)] public virtual bool Disabled { get; set; }
}

/// <summary>机构</summary>
public class Organization : Organization<Organization, User>
{
}
