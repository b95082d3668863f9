// Stand-in for the Furion framework: an in-process event bus calling [EventSubscribe] methods of the subscribers.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.EventBus;

/// <summary>Marks a class whose [EventSubscribe] methods handle events.</summary>
public interface IEventSubscriber { }

/// <summary>Marks a method <c>Task M(EventHandlerExecutingContext)</c> handling the event of this id.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class EventSubscribeAttribute(string eventId) : Attribute
{
    public string EventId { get; } = eventId;
}

/// <summary>An event: its id and payload.</summary>
public interface IEventSource
{
    string EventId { get; }
    object Payload { get; }
    CancellationToken CancellationToken { get; }
}

/// <summary>The event source handed to the handlers.</summary>
public sealed class ChannelEventSource(string eventId, object payload, CancellationToken cancellationToken = default) : IEventSource
{
    public string EventId { get; } = eventId;
    public object Payload { get; } = payload;
    public CancellationToken CancellationToken { get; } = cancellationToken;
}

/// <summary>What a handler receives.</summary>
public sealed class EventHandlerExecutingContext(IEventSource source)
{
    public IEventSource Source { get; } = source;
}

/// <summary>Publishes events.</summary>
public interface IEventPublisher
{
    /// <summary>Runs every handler of <paramref name="eventId"/> in turn; returns when they are done.</summary>
    Task PublishAsync(string eventId, object payload = default, CancellationToken cancellationToken = default);
}

internal sealed class EventPublisher(IServiceScopeFactory scopeFactory) : IEventPublisher
{
    public async Task PublishAsync(string eventId, object payload = default, CancellationToken cancellationToken = default)
    {
        using var scope = scopeFactory.CreateScope();
        var context = new EventHandlerExecutingContext(new ChannelEventSource(eventId, payload, cancellationToken));
        foreach (var subscriber in scope.ServiceProvider.GetServices<IEventSubscriber>())
            foreach (var method in subscriber.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (method.GetCustomAttributes<EventSubscribeAttribute>().Any(a => a.EventId == eventId)
                    && method.Invoke(subscriber, BindingFlags.DoNotWrapExceptions, null, [context], null) is Task task)
                    await task;
    }
}
