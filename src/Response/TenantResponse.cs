/*
 * Tenant read model that combines Tenant columns with the tenant organization's name and level and
 * the administrator's account, phone and email. It also carries audit times and user names.
 */
using Rendanix.Model;

namespace Rendanix.UserCenter.Response;

/// <summary>租户信息（含机构与管理员）</summary>
public class TenantResponse
{
    public long Id { get; set; }
    public long OrgId { get; set; }
    /// <summary>租户机构名称</summary>
    public string Name { get; set; }
    public HospitalLevel Level { get; set; }
    public long UserId { get; set; }
    public string AdminAccount { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public TenantType TenantType { get; set; }
    public DatabaseType DbType { get; set; }
    /// <summary>
    /// Connection and ConfigId are returned as stored. SlaveConnections is not part of this
    /// response.
    /// </summary>
    public string Connection { get; set; }
    public string ConfigId { get; set; }
    public string SSIC { get; set; }
    public InstitutionalTerritory InstitutionalTerritory { get; set; }
    public int OrderNo { get; set; }
    public string Remark { get; set; }
    public BaseStatus Status { get; set; }
    public DateTime? CreateTime { get; set; }
    public string CreateUserName { get; set; }
    public DateTime? ModifyTime { get; set; }
    public string ModifyUserName { get; set; }
}
