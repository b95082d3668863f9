/*
 * Request bodies for position roles, keyed by an organization and position pair.
 * SetPositionRoleRequest adds the role Ids to assign to that pair.
 */
using Rendanix.Model.Request;

namespace Rendanix.UserCenter.Request;

/// <summary>职位角色分页查询请求</summary>
public class PagePositionRoleRequest : PageRequest
{
}

/// <summary>职位角色列表查询请求</summary>
public class ListPositionRoleRequest
{
    public long OrgId { get; set; }
    /// <summary>职位名称</summary>
    public string Name { get; set; }
    /// <summary>职位编码</summary>
    public string Code { get; set; }
}

/// <summary>机构-职位键</summary>
public class KeyPositionRoleRequest
{
    public long OrgId { get; set; }
    public long PositionId { get; set; }
}

/// <summary>设置职位角色请求</summary>
public class SetPositionRoleRequest : KeyPositionRoleRequest
{
    /// <summary>
    /// RoleIds has no initializer, so it is null when the body omits it.
    /// </summary>
    public List<long> RoleIds { get; set; }
}
