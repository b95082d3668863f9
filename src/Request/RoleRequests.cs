/*
 * Request bodies for role paging, lookup, add and update, and for granting menus and data scope.
 * UpdateRoleRequest is AddRoleRequest unchanged.
 */
using Rendanix.Model;
using Rendanix.Model.Request;

namespace Rendanix.UserCenter.Request;

/// <summary>角色分页查询请求</summary>
public class PageRoleRequest : PageRequest
{
    public string Name { get; set; }
    public string Code { get; set; }
}

/// <summary>角色请求（Id，设置状态时带 Status）</summary>
public class GetRoleRequest : BaseIdRequest
{
    public BaseStatus Status { get; set; }
}

/// <summary>增加角色请求</summary>
public class AddRoleRequest
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public int OrderNo { get; set; }
    public string Remark { get; set; }
    public BaseStatus Status { get; set; } = BaseStatus.Enable;
    /// <summary>授予的菜单Id</summary>
    public List<long> MenuIds { get; set; }
}

/// <summary>更新角色请求</summary>
public class UpdateRoleRequest : AddRoleRequest
{
}

/// <summary>授权角色菜单请求</summary>
public class GrantRoleMenuRequest : BaseIdRequest
{
    /// <summary>
    /// Starts as an empty list, unlike AddRoleRequest.MenuIds, which is null when omitted.
    /// </summary>
    public List<long> MenuIds { get; set; } = [];
}

/// <summary>授权角色数据范围请求</summary>
public class GrantRoleOrganizationRequest : BaseIdRequest
{
    /// <summary>数据范围（DataScope 的值）</summary>
    public int DataScope { get; set; }
    /// <summary>
    /// DataScope travels as an int here, while Role stores the DataScope enum. OrgIds starts as an
    /// empty list.
    /// </summary>
    public List<long> OrgIds { get; set; } = [];
}
