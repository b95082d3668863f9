/*
 * Handles three event-bus messages about online users by passing each event context and the
 * matching online-user service method to the base class's ExecuteAsync. The messages force a user
 * offline by a long ID, broadcast a notice request, and run a cleanup with no payload. The service
 * is fetched once, when this singleton subscriber is built, and all three handlers then share it.
 */
using Rendanix.Model.Request;
using Rendanix.Service;
using Furion.DependencyInjection;
using Furion.EventBus;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Rendanix.UserCenter;
/// <summary>
/// 在线用户订阅服务
/// </summary>
public class OnlineUserSubscriberService : BaseEventSubscriber, IEventSubscriber, ISingleton
{
    /// <summary>
    /// Set only in the constructor, so every handler uses this one instance for the subscriber's
    /// whole lifetime.
    /// </summary>
    private readonly IOnlineUserService _service;
    /// <summary>
    /// 在线用户订阅服务
    /// </summary>
    /// <param name="scopeFactory"></param>
    public OnlineUserSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
    {
        // This call can rely on the scope factory because C# runs the base constructor, which
        // receives it, before this body.
        _service = GetRequiredService<IOnlineUserService>();
    }
    /// <summary>
    /// 通过用户ID踢掉在线用户
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    [Description("通过用户ID踢掉在线用户")]
    [EventSubscribe("Rendanix.UserCenter.OnlineUser:ForceOffline")]
    [Produces(typeof(long))]
    public virtual Task ForceOfflineAsync(EventHandlerExecutingContext context)
               => ExecuteAsync<long>(context, _service.ForceOfflineAsync);
    /// <summary>
    /// 发布站内通知公告广播通知在线账号
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    [Description("发布站内通知公告广播通知在线账号")]
    [EventSubscribe("Rendanix.UserCenter.OnlineUser:PublishNotice")]
    [Produces(typeof(PublishNoticeRequest))]
    public virtual Task PublishNoticeAsync(EventHandlerExecutingContext context)
               => ExecuteAsync<PublishNoticeRequest>(context, _service.PublishNoticeAsync);
    /// <summary>
    /// 清理在线用户
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    [Description("清理在线用户")]
    [EventSubscribe("Rendanix.UserCenter.OnlineUser:Cleanup")]
    public virtual Task CleanupAsync(EventHandlerExecutingContext context)
               => ExecuteAsync(context, _service.CleanupAsync);
}
