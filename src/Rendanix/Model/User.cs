/*
 * Maps the user account record for SqlSugar: login data, personal and contact details, job
 * placement, last-login data and tenant, each as a column with a code-first default and, for
 * strings, a length. The three type parameters type only the unmapped properties at the end, and
 * TUser also types the audit base. The non-generic User closes them with Organization, Position
 * and User itself.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>用户</summary>
public class User<TOrg, TPos, TUser> : AuditEntity<TUser>, IGender
{
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string Account { get; set; }
    [SugarColumn(DefaultValue = "", Length = 512)] public virtual string Password { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string RealName { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string NickName { get; set; }
    [SugarColumn(DefaultValue = "", Length = 512)] public virtual string Avatar { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual Gender Gender { get; set; }
    /// <summary>
    /// Age is stored as a string whose column default is the text 0, not a number.
    /// </summary>
    [SugarColumn(DefaultValue = "0")] public virtual string Age { get; set; }
    /// <summary>
    /// The property is a non-nullable DateTime. Its column default 1753-01-01 00:00:00, which
    /// JoinDate and LastLoginTime share, is the lowest value SQL Server's datetime type accepts.
    /// </summary>
    [SugarColumn(DefaultValue = "1753-01-01 00:00:00")] public virtual DateTime Birthday { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string Nation { get; set; }
    [SugarColumn(DefaultValue = "", Length = 16)] public virtual string Phone { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual CardType CardType { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string IdCardNum { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Email { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string Address { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual CultureLevel CultureLevel { get; set; }
    /// <summary>
    /// The other enum columns default to 0, but PoliticalStatus defaults to the underlying value
    /// 13. The request classes default to PoliticalStatus.Masses instead.
    /// </summary>
    [SugarColumn(DefaultValue = "13")] public virtual PoliticalStatus PoliticalStatus { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string College { get; set; }
    [SugarColumn(DefaultValue = "", Length = 16)] public virtual string OfficePhone { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string EmergencyContact { get; set; }
    [SugarColumn(DefaultValue = "", Length = 16)] public virtual string EmergencyPhone { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string EmergencyAddress { get; set; }
    [SugarColumn(DefaultValue = "", Length = 512)] public virtual string Introduction { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual int OrderNo { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual BaseStatus Status { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string Remark { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual AccountType AccountType { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long OrgId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long ManagerUserId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long PositionId { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string JobNum { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string PositionLevel { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string PositionTitle { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string Expertise { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string OfficeZone { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string Office { get; set; }
    [SugarColumn(DefaultValue = "1753-01-01 00:00:00")] public virtual DateTime JoinDate { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string LastLoginIp { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string LastLoginAddress { get; set; }
    [SugarColumn(DefaultValue = "1753-01-01 00:00:00")] public virtual DateTime LastLoginTime { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string LastLoginDevice { get; set; }
    [SugarColumn(DefaultValue = "", Length = 512)] public virtual string Signature { get; set; }
    /// <summary>
    /// IsOnlyIgnoreUpdate keeps TenantId out of SqlSugar updates, so a user's tenant is written
    /// only on insert.
    /// </summary>
    [SugarColumn(DefaultValue = "0", IsOnlyIgnoreUpdate = true)] public virtual long TenantId { get; set; }
    /// <summary>
    /// A bool column whose default 0 means false.
    /// </summary>
    [SugarColumn(DefaultValue = "0")] public virtual bool IsSynchronous { get; set; }
    /// <summary>
    /// IsIgnore keeps these three properties out of the table mapping, so loading a User leaves
    /// them at their default. TOrg, TPos and TUser type them, while OrgId, PositionId and
    /// ManagerUserId are the columns actually stored.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual TOrg Organization { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TPos Position { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TUser ManagerUser { get; set; }
}

/// <summary>用户</summary>
public class User : User<Organization, Position, User>
{
}
