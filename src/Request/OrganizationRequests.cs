/*
 * Request bodies for organizations. Here the add request derives from the update request and adds
 * only TenantId, so both carry Id and all the update fields.
 */
using Rendanix.Model;

namespace Rendanix.UserCenter.Request;

/// <summary>机构查询请求</summary>
public class GetOrganizationRequest
{
    /// <summary>根机构Id</summary>
    public long Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public string Type { get; set; }
}

/// <summary>更新机构请求</summary>
public class UpdateOrganizationRequest
{
    public long Id { get; set; }
    public long ParentId { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    /// <summary>
    /// Level uses the HospitalLevel enum, while Type stays a free string, as in
    /// GetOrganizationRequest.
    /// </summary>
    public HospitalLevel Level { get; set; }
    public string Type { get; set; }
    public long DirectorId { get; set; }
    public int OrderNo { get; set; }
    public string Remark { get; set; }
    /// <summary>
    /// Initialized to Enable when a body omits Status.
    /// </summary>
    public BaseStatus Status { get; set; } = BaseStatus.Enable;
}

/// <summary>增加机构请求</summary>
public class AddOrganizationRequest : UpdateOrganizationRequest
{
    public long TenantId { get; set; }
}
