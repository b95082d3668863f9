/*
 * Handles online users through two channels: a SignalR hub context that pushes messages to
 * connected clients, and a SqlSugar repository of OnlineUser rows. Forcing a user offline sends
 * the notice first and deletes the rows second. Cleanup deletes every row the repository reaches,
 * using a predicate of true.
 */
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model.Request;
using Rendanix.Service;
using Rendanix.UserCenter.Hub;
using Furion.DependencyInjection;
using Microsoft.AspNetCore.SignalR;
using OnlineUser = Rendanix.UserCenter.DataEntity.OnlineUser;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 在线用户服务
/// </summary>
public class OnlineUserService : IOnlineUserService, IScoped
{
    private readonly ISqlSugarRepository<OnlineUser> _repository;
    private readonly IHubContext<OnlineUserHub> _hubContext;

    public OnlineUserService(ISqlSugarRepository<OnlineUser> repository, IHubContext<OnlineUserHub> hubContext)
    {
        _repository = repository;
        _hubContext = hubContext;
    }

    /// <summary>
    /// 强制用户下线：通知该用户的所有连接（客户端方法 ForceOffline），并删除其在线记录
    /// </summary>
    public async Task<bool> ForceOfflineAsync(long userId, CancellationToken cancellationToken = default)
    {
        // The SignalR user identifier must equal the decimal string of the user Id. If SendAsync
        // throws, the deletion below is skipped.
        await _hubContext.Clients.User(userId.ToString()).SendAsync(OnlineUserHub.ForceOffline, "您已被强制下线", cancellationToken);
        return await _repository.DeleteAsync(u => u.UserId == userId, cancellationToken);
    }

    /// <summary>
    /// 发布站内通知公告，广播通知在线账号（客户端方法 PublishNotice）
    /// </summary>
    public async Task<bool> PublishNoticeAsync(PublishNoticeRequest request, CancellationToken cancellationToken = default)
    {
        // Returns true once the broadcast is sent. The request object goes to every connected
        // client as is.
        await _hubContext.Clients.All.SendAsync(OnlineUserHub.PublishNotice, request, cancellationToken);
        return true;
    }

    /// <summary>
    /// 清理在线用户
    /// </summary>
    public Task<bool> CleanupAsync(CancellationToken cancellationToken = default)
        => _repository.DeleteAsync(u => true, cancellationToken);
}
