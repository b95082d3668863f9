namespace Rendanix.DataSync.Client;

/// <summary>
/// 配置中心客户端
/// </summary>
public interface IConfigClient
{
    /// <summary>
    /// 按编码获取配置值
    /// </summary>
    Task<T> GetConfigValueAsync<T>(string code, CancellationToken cancellationToken = default);
}
