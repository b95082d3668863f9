/*
 * Base for CAP subscribers that handle each message inside its own dependency-injection scope.
 * ExecuteAsync creates an async scope, resolves T from it and awaits the action. Scoped services
 * therefore live for exactly one message.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Rendanix.CAP;

/// <summary>
/// CAP 订阅基类：每条消息在新的作用域中解析 <typeparamref name="T"/> 并执行调用
/// </summary>
public abstract class BaseCapSubscribe<T>
{
    private readonly IServiceScopeFactory _scopeFactory;

    protected BaseCapSubscribe(IServiceScopeFactory scopeFactory) => _scopeFactory = scopeFactory;

    protected async Task ExecuteAsync(Func<T, Task> action)
    {
        // The scope is disposed only after the awaited action finishes. Without the await inside,
        // scoped services could be disposed mid-call.
        await using var scope = _scopeFactory.CreateAsyncScope();
        // Throws if T is not registered, rather than passing null to the action.
        await action(scope.ServiceProvider.GetRequiredService<T>());
    }
}
