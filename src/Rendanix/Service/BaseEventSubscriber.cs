/*
 * Base class for Furion event-bus subscribers. Each instance opens one DI scope when it is
 * constructed and resolves services from that scope. It converts the event payload to the
 * handler's parameter type and disposes the scope in Dispose.
 */
using Furion.EventBus;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Rendanix.Service;

/// <summary>
/// 事件订阅者基类：解析服务，并以事件载荷调用处理方法
/// </summary>
public abstract class BaseEventSubscriber : IDisposable
{
    private readonly IServiceScope _scope;

    /// <summary>
    /// 事件订阅者基类
    /// </summary>
    /// <param name="scopeFactory">服务作用域工厂</param>
    protected BaseEventSubscriber(IServiceScopeFactory scopeFactory) => _scope = scopeFactory.CreateScope();

    /// <summary>
    /// 从订阅者自身的作用域中解析服务（与订阅者同生命周期）
    /// </summary>
    protected T GetRequiredService<T>() => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// 以转换为 <typeparamref name="T"/> 的事件载荷执行处理方法
    /// </summary>
    protected Task ExecuteAsync<T>(EventHandlerExecutingContext context, Func<T, CancellationToken, Task> handler)
    {
        var payload = context.Source.Payload;
        // A payload that is already a T passes through unchanged. Any other object is
        // round-tripped through a Json.NET JToken, so a JObject or an anonymous object with
        // matching property names becomes a T. A null payload gives default(T).
        var value = payload switch { null => default, T t => t, _ => JToken.FromObject(payload).ToObject<T>() };
        return handler(value, context.Source.CancellationToken);
    }

    /// <summary>
    /// 执行无载荷的处理方法
    /// </summary>
    protected Task ExecuteAsync(EventHandlerExecutingContext context, Func<CancellationToken, Task> handler) => handler(context.Source.CancellationToken);

    /// <inheritdoc/>
    public void Dispose()
    {
        _scope.Dispose();
        GC.SuppressFinalize(this);
    }
}
