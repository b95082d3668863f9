using Rendanix.DataSync.Request;

namespace Rendanix.DataSync.Client;

/// <summary>
/// 数据同步中心的租户客户端
/// </summary>
public interface ITenantClient
{
    /// <summary>
    /// 新增或修改租户
    /// </summary>
    Task<bool> SetAsync(SetTenantRequest request, CancellationToken cancellationToken = default);
}
