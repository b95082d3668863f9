/*
 * Request bodies for menu queries, creation, update and user favourites. UpdateMenuRequest is
 * AddMenuRequest plus the Id of the menu to change.
 */
using Rendanix.Model;

namespace Rendanix.UserCenter.Request;

/// <summary>菜单查询请求</summary>
public class GetMenuRequest
{
    public string Title { get; set; }
    /// <summary>
    /// Nullable, so a query can carry no type at all, unlike AddMenuRequest.Type.
    /// </summary>
    public MenuType? Type { get; set; }
}

/// <summary>增加菜单请求</summary>
public class AddMenuRequest
{
    public long ParentId { get; set; }
    public MenuType Type { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public string Component { get; set; }
    public string Redirect { get; set; }
    public string Permission { get; set; }
    public string Title { get; set; }
    public string Icon { get; set; }
    public bool IsIframe { get; set; }
    public string OutLink { get; set; }
    public bool IsHide { get; set; }
    public bool IsKeepAlive { get; set; }
    public bool IsAffix { get; set; }
    public int OrderNo { get; set; }
    /// <summary>
    /// Initialized to Enable, so a body that omits Status gets Enable.
    /// </summary>
    public BaseStatus Status { get; set; } = BaseStatus.Enable;
    public string Remark { get; set; }
}

/// <summary>更新菜单请求</summary>
public class UpdateMenuRequest : AddMenuRequest
{
    public long Id { get; set; }
}

/// <summary>收藏菜单请求</summary>
public class UserMenuRequest
{
    public long UserId { get; set; }
    /// <summary>
    /// Starts as an empty list, so it is not null unless a caller explicitly sets null.
    /// </summary>
    public List<long> MenuIds { get; set; } = [];
}
