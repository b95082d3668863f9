/*
 * Minimal role view carrying only Id, code and name.
 */
namespace Rendanix.UserCenter.Response;

/// <summary>角色简要信息</summary>
public class RoleResponse
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}
