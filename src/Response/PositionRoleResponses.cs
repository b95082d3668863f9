/*
 * Position-role read models. They are a flat row of organization, position and role Ids, an
 * identical list-item subclass, and an organization-position view that nests its roles as
 * RoleResponse entries.
 */
namespace Rendanix.UserCenter.Response;

/// <summary>职位角色</summary>
public class PositionRoleResponse
{
    public long Id { get; set; }
    public long OrgId { get; set; }
    public long PositionId { get; set; }
    public long RoleId { get; set; }
}

/// <summary>职位角色列表项</summary>
public class PositionRoleItemResponse : PositionRoleResponse
{
}

/// <summary>机构职位及其角色</summary>
public class OrganizationPositionResponse
{
    public long OrgId { get; set; }
    public string OrgName { get; set; }
    public long PositionId { get; set; }
    public string PositionCode { get; set; }
    public string PositionName { get; set; }
    public List<RoleResponse> Roles { get; set; }
}
