/*
 * Request bodies for user paging, Id lookup, add, update, role grants and password changes.
 * AddUserRequest mirrors most User columns and adds RoleIds and ExtOrgIds. Despite its name,
 * ExtOrgIds is a list of UserExtOrganization entities, not Ids. UpdateUserRequest adds nothing.
 */
using Rendanix.Model;
using Rendanix.Model.Request;

namespace Rendanix.UserCenter.Request;

/// <summary>用户分页查询请求</summary>
public class PageUserRequest : PageRequest
{
    /// <summary>
    /// OrgId and OrgIds are separate filters. The list properties have no initializer, so omitted
    /// lists are null.
    /// </summary>
    public long OrgId { get; set; }
    public List<long> OrgIds { get; set; }
    public List<long> PositionIds { get; set; }
    /// <summary>姓名或手机号</summary>
    public string Filter { get; set; }
    public string Phone { get; set; }
    /// <summary>
    /// These filters are nullable, so null can leave AccountType, Status and the date bounds unset,
    /// which the non-nullable fields cannot express.
    /// </summary>
    public AccountType? AccountType { get; set; }
    public BaseStatus? Status { get; set; }
    public DateTime? BeginDate { get; set; }
    public DateTime? EndDate { get; set; }
}

/// <summary>用户Id列表查询请求</summary>
public class GetUserIdsRequest
{
    /// <summary>
    /// The same OrgIds and PositionIds filters as PageUserRequest, without paging.
    /// </summary>
    public List<long> OrgIds { get; set; }
    public List<long> PositionIds { get; set; }
}

/// <summary>增加用户请求</summary>
public class AddUserRequest
{
    public long Id { get; set; }
    public long TenantId { get; set; }
    public string Account { get; set; }
    public string RealName { get; set; }
    public string NickName { get; set; }
    public Gender Gender { get; set; }
    public DateTime Birthday { get; set; }
    public string Nation { get; set; }
    public string Phone { get; set; }
    public CardType CardType { get; set; }
    public string IdCardNum { get; set; }
    public string Email { get; set; }
    public string Address { get; set; }
    public CultureLevel CultureLevel { get; set; }
    /// <summary>
    /// Defaults to PoliticalStatus.Masses, whereas the User column default is the underlying value
    /// 13.
    /// </summary>
    public PoliticalStatus PoliticalStatus { get; set; } = PoliticalStatus.Masses;
    public string College { get; set; }
    public string OfficePhone { get; set; }
    public string EmergencyContact { get; set; }
    public string EmergencyPhone { get; set; }
    public string EmergencyAddress { get; set; }
    public string Introduction { get; set; }
    public int OrderNo { get; set; }
    /// <summary>
    /// Initialized to Enable when a body omits Status.
    /// </summary>
    public BaseStatus Status { get; set; } = BaseStatus.Enable;
    public string Remark { get; set; }
    public AccountType AccountType { get; set; }
    public long OrgId { get; set; }
    public long ManagerUserId { get; set; }
    public long PositionId { get; set; }
    public string JobNum { get; set; }
    public string PositionLevel { get; set; }
    public string PositionTitle { get; set; }
    public string Expertise { get; set; }
    public string OfficeZone { get; set; }
    public string Office { get; set; }
    /// <summary>
    /// JoinDate and Birthday are non-nullable, so omitted values arrive as DateTime.MinValue, not
    /// as the entity's 1753-01-01 column default.
    /// </summary>
    public DateTime JoinDate { get; set; }
    /// <summary>授予的角色Id</summary>
    public List<long> RoleIds { get; set; }
    /// <summary>兼职机构</summary>
    public List<Rendanix.Model.UserExtOrganization> ExtOrgIds { get; set; }
}

/// <summary>更新用户请求</summary>
public class UpdateUserRequest : AddUserRequest
{
}

/// <summary>授权用户角色请求</summary>
public class GrantUserRoleRequest
{
    public long UserId { get; set; }
    /// <summary>
    /// RoleIds has no initializer, so it is null when omitted.
    /// </summary>
    public List<long> RoleIds { get; set; }
}

/// <summary>修改密码请求</summary>
public class ChangePasswordRequest
{
    public string PasswordOld { get; set; }
    public string PasswordNew { get; set; }
}
