// Stand-in for the config centre server: values come from the `SysConfig` section of appsettings.
using Microsoft.Extensions.Configuration;

namespace Rendanix.DataSync.Client;

/// <summary>
/// 配置中心客户端的替身：读取 appsettings 的 SysConfig 节
/// </summary>
public class ConfigClient(IConfiguration configuration) : IConfigClient
{
    /// <inheritdoc/>
    public Task<T> GetConfigValueAsync<T>(string code, CancellationToken cancellationToken = default)
        => Task.FromResult(configuration.GetSection("SysConfig").GetSection(code).Get<T>());
}
