/*
 * Link entities joining roles, users, menus, organizations and positions. Each row has its own
 * long Id plus plain long key columns. The generic parameters only type navigation properties,
 * which IsIgnore keeps out of the table. None of them derives from AuditEntity, so they carry no
 * audit or soft-delete columns and get no soft-delete filter. On insert the write hook still
 * assigns Id when it is 0.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>角色菜单</summary>
public class RoleMenu<TMenu> : IBaseId, IRoleId
{
    [SugarColumn(IsPrimaryKey = true)] public virtual long Id { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long RoleId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long MenuId { get; set; }
    /// <summary>
    /// Not stored; holds the menu for MenuId only when code assigns it.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual TMenu Menu { get; set; }
}

/// <summary>角色机构</summary>
public class RoleOrganization<TOrg> : IBaseId, IRoleId
{
    [SugarColumn(IsPrimaryKey = true)] public virtual long Id { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long RoleId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long OrgId { get; set; }
    /// <summary>
    /// Not stored; holds the organization for OrgId only when code assigns it.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual TOrg Organization { get; set; }
}

/// <summary>职位角色</summary>
public class PositionRole<TOrg, TPos, TRole> : IBaseId, IRoleId
{
    /// <summary>
    /// One row binds a role to an organization and position pair through OrgId, PositionId and
    /// RoleId.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)] public virtual long Id { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long OrgId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long PositionId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long RoleId { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TOrg Organization { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TPos Position { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TRole Role { get; set; }
}

/// <summary>用户菜单</summary>
public class UserMenu<TUser, TMenu> : IBaseId, IUserId
{
    [SugarColumn(IsPrimaryKey = true)] public virtual long Id { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long UserId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long MenuId { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TMenu Menu { get; set; }
    /// <summary>
    /// Not stored; holds the user for UserId only when code assigns it.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual TUser User { get; set; }
}

/// <summary>用户扩展机构</summary>
public class UserExtOrganization<TOrg, TPos, TUser> : IBaseId, IUserId
{
    /// <summary>
    /// One row records an extra organization for a user. Position, job number, level, join date and
    /// sync flag are kept per membership.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)] public virtual long Id { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long UserId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long OrgId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long PositionId { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string JobNum { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string PositionLevel { get; set; }
    [SugarColumn(DefaultValue = "1753-01-01 00:00:00")] public virtual DateTime JoinDate { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual bool IsSynchronous { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TOrg Organization { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TPos Position { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TUser User { get; set; }
}

/// <summary>用户扩展机构</summary>
public class UserExtOrganization : UserExtOrganization<Organization, Position, User>
{
}
