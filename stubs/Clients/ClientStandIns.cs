// Stand-in for the remote servers' client registration: the config, data-sync and file centre stand-ins as singletons.
using Rendanix.DataSync.Client;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// 注册服务端替身
/// </summary>
public static class ClientStandInsExtensions
{
    /// <summary>
    /// 注册配置中心、数据同步中心、文件中心客户端的替身
    /// </summary>
    public static IServiceCollection AddClientStandIns(this IServiceCollection services) => services
        .AddSingleton<IConfigClient, ConfigClient>()
        .AddSingleton<ITenantClient, TenantClient>()
        .AddSingleton<IFileClient, FileClient>();
}
