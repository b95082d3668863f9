/*
 * User list row that flattens User columns together with organization and position names, the
 * organization's status, audit Ids and names, and the extra organization names joined into one
 * string.
 */
using Rendanix.Model;

namespace Rendanix.UserCenter.Response;

/// <summary>用户分页列表项</summary>
public class UserResponse
{
    public long Id { get; set; }
    public long TenantId { get; set; }
    public string Account { get; set; }
    public string RealName { get; set; }
    public string Avatar { get; set; }
    public DateTime Birthday { get; set; }
    public Gender Gender { get; set; }
    /// <summary>
    /// Age is a string here, as in the User entity.
    /// </summary>
    public string Age { get; set; }
    public string IdCardNum { get; set; }
    public string Nation { get; set; }
    public CultureLevel CultureLevel { get; set; }
    public AccountType AccountType { get; set; }
    public string Phone { get; set; }
    public long OrgId { get; set; }
    public string OrgName { get; set; }
    /// <summary>所属机构状态（启用时为空）</summary>
    public BaseStatus? OrgStatus { get; set; }
    public long PositionId { get; set; }
    public string PositionName { get; set; }
    /// <summary>
    /// ManagerUserId is returned as an Id only; no manager name is included.
    /// </summary>
    public long ManagerUserId { get; set; }
    public string Address { get; set; }
    public PoliticalStatus PoliticalStatus { get; set; }
    public BaseStatus Status { get; set; }
    public int OrderNo { get; set; }
    public string Remark { get; set; }
    public DateTime? CreateTime { get; set; }
    public DateTime? ModifyTime { get; set; }
    public long CreateBy { get; set; }
    public string CreateUserName { get; set; }
    public long ModifyBy { get; set; }
    public string ModifyUserName { get; set; }
    /// <summary>兼职机构名称，逗号分隔</summary>
    public string ExtOrgNames { get; set; }
}
