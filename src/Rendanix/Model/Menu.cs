/*
 * Menu entity holding a tree link, routing, display and permission data on top of the audit
 * fields. The generic form takes the child and user types; Menu closes it over itself and User.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>菜单</summary>
public class Menu<TMenu, TUser> : AuditEntity<TUser>
{
    /// <summary>
    /// Links a menu to its parent by Id; the tree comes from matching ParentId against Id.
    /// </summary>
    [SugarColumn(DefaultValue = "0")] public virtual long ParentId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual MenuType Type { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Name { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Path { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Component { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Redirect { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Permission { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Title { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual BaseStatus Status { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Icon { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual bool IsIframe { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string OutLink { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual bool IsHide { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual bool IsKeepAlive { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual bool IsAffix { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual int OrderNo { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long AppId { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string Remark { get; set; }
    /// <summary>
    /// Not stored; holds child menus only when code assigns them in memory.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual IEnumerable<TMenu> Children { get; set; }
}

/// <summary>菜单</summary>
public class Menu : Menu<Menu, User>
{
}
