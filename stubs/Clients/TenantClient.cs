// Stand-in for the data-sync centre server's tenant store: keeps the tenants it is told of in memory.
using System.Collections.Concurrent;
using Rendanix.DataSync.Request;

namespace Rendanix.DataSync.Client;

/// <summary>
/// 数据同步中心租户客户端的替身
/// </summary>
public class TenantClient : ITenantClient
{
    /// <summary>
    /// 已登记的租户
    /// </summary>
    public ConcurrentDictionary<long, SetTenantRequest> Tenants { get; } = new();

    /// <inheritdoc/>
    public Task<bool> SetAsync(SetTenantRequest request, CancellationToken cancellationToken = default)
    {
        Tenants[request.Id] = new SetTenantRequest { Id = request.Id, Name = request.Name, Disabled = request.Disabled, Remark = request.Remark };
        return Task.FromResult(true);
    }
}
