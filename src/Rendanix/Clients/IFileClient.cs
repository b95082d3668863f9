namespace Rendanix.DataSync.Client;

/// <summary>
/// 文件中心客户端
/// </summary>
public interface IFileClient
{
    /// <summary>
    /// 按文件Id删除已存储的文件
    /// </summary>
    Task<bool> DeleteByIdAsync(long id, CancellationToken cancellationToken = default);
}
