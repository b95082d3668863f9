/*
 * Request bodies for a user's extra organization links. The set request extends the delete key,
 * which is an Id or an organization, position and user triple, with job details and an IsDirect
 * flag.
 */
namespace Rendanix.UserCenter.Request;

/// <summary>删除用户兼职机构请求：按 Id，或按机构、职位、用户</summary>
public class DeleteUserExtOrganizationRequest
{
    public long Id { get; set; }
    public long OrgId { get; set; }
    public long PositionId { get; set; }
    public long UserId { get; set; }
}

/// <summary>设置用户兼职机构请求</summary>
public class SetUserExtOrganizationRequest : DeleteUserExtOrganizationRequest
{
    public string JobNum { get; set; }
    public string PositionLevel { get; set; }
    public DateTime JoinDate { get; set; }
    /// <summary>直接写到用户的主机构、职位上</summary>
    public bool IsDirect { get; set; }
}
