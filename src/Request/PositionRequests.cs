/*
 * Request bodies for positions. UpdatePositionRequest adds nothing, so add and update share Id,
 * TenantId and the editable fields.
 */
using Rendanix.Model;

namespace Rendanix.UserCenter.Request;

/// <summary>职位查询请求</summary>
public class GetPositionRequest
{
    public string Name { get; set; }
    public string Code { get; set; }
}

/// <summary>增加职位请求</summary>
public class AddPositionRequest
{
    public long Id { get; set; }
    public long TenantId { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public int OrderNo { get; set; }
    public string Remark { get; set; }
    /// <summary>
    /// Initialized to Enable when a body omits Status.
    /// </summary>
    public BaseStatus Status { get; set; } = BaseStatus.Enable;
}

/// <summary>更新职位请求</summary>
public class UpdatePositionRequest : AddPositionRequest
{
}
