using Rendanix.Model.Request;

namespace Rendanix.Service;

/// <summary>
/// 在线用户服务
/// </summary>
public interface IOnlineUserService
{
    /// <summary>
    /// 强制用户下线
    /// </summary>
    Task<bool> ForceOfflineAsync(long userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 发布站内通知公告，广播通知在线账号
    /// </summary>
    Task<bool> PublishNoticeAsync(PublishNoticeRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 清理在线用户
    /// </summary>
    Task<bool> CleanupAsync(CancellationToken cancellationToken = default);
}
