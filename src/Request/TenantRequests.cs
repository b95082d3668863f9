/*
 * Request bodies for tenant paging, add and update. The add request mixes Tenant columns with
 * Name, Level, AdminAccount, Phone and Email, which Tenant itself lacks. TenantResponse returns
 * those fields beside OrgId and UserId.
 */
using Rendanix.Model;
using Rendanix.Model.Request;

namespace Rendanix.UserCenter.Request;

/// <summary>租户分页查询请求</summary>
public class PageTenantRequest : PageRequest
{
    public string Name { get; set; }
    public string Phone { get; set; }
    /// <summary>
    /// Both filters are initialized to their None members when a body omits them.
    /// </summary>
    public InstitutionalTerritory InstitutionalTerritory { get; set; } = InstitutionalTerritory.None;
    public HospitalLevel Level { get; set; } = HospitalLevel.None;
}

/// <summary>增加租户请求</summary>
public class AddTenantRequest
{
    public long Id { get; set; }
    /// <summary>租户机构名称</summary>
    public string Name { get; set; }
    public HospitalLevel Level { get; set; }
    public string AdminAccount { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// Omitted values become TenantType.COLUMN here, and further down
    /// InstitutionalTerritory.Localized and BaseStatus.Enable.
    /// </summary>
    public TenantType TenantType { get; set; } = TenantType.COLUMN;
    public DatabaseType DbType { get; set; }
    public string Connection { get; set; }
    public string SlaveConnections { get; set; }
    public string SSIC { get; set; }
    public InstitutionalTerritory InstitutionalTerritory { get; set; } = InstitutionalTerritory.Localized;
    public int OrderNo { get; set; }
    public string Remark { get; set; }
    public BaseStatus Status { get; set; } = BaseStatus.Enable;
    public long OrgId { get; set; }
    public long UserId { get; set; }
}

/// <summary>更新租户请求</summary>
public class UpdateTenantRequest : AddTenantRequest
{
}
