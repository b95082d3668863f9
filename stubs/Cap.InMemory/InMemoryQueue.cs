// Stand-in for a CAP message broker: an in-process queue per consumer group; a message sent to a topic
// is delivered once to every group subscribed to that topic.
using System.Collections.Concurrent;
using System.Threading.Channels;
using DotNetCore.CAP;
using DotNetCore.CAP.Internal;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Transport;
using Microsoft.Extensions.DependencyInjection;

namespace Cap.InMemory;

/// <summary>
/// The broker: one queue per group, bound to the topics the group subscribed to. Like queues declared
/// before the application starts, the queues of all the application's subscribers exist from the first
/// message on, so a message sent before a consumer has started waits for it.
/// </summary>
public sealed class InMemoryQueue(IServiceProvider provider)
{
    internal static readonly BrokerAddress Address = new("InMemory", "localhost");
    private readonly ConcurrentDictionary<string, GroupQueue> _groups = new();
    private bool _declared;

    internal GroupQueue GetGroup(string group) => _groups.GetOrAdd(group, _ => new GroupQueue());

    private void Declare()
    {
        lock (_groups)
        {
            if (_declared) return;
            foreach (var consumer in provider.GetRequiredService<IConsumerServiceSelector>().SelectCandidates())
                GetGroup(consumer.Attribute.Group).Topics.TryAdd(consumer.TopicName, 0);
            _declared = true;
        }
    }

    /// <summary>Copies the message, with its group header set, into the queue of every group bound to its name.</summary>
    public void Send(TransportMessage message)
    {
        Declare();
        var name = message.GetName();
        foreach (var (group, queue) in _groups)
        {
            if (queue.Topics.ContainsKey(name))
            {
                var headers = new Dictionary<string, string>(message.Headers) { [Headers.Group] = group };
                queue.Messages.Writer.TryWrite(new TransportMessage(headers, message.Body));
            }
        }
    }
}

internal sealed class GroupQueue
{
    public readonly ConcurrentDictionary<string, byte> Topics = new();
    public readonly Channel<TransportMessage> Messages = Channel.CreateUnbounded<TransportMessage>();
}

public sealed class InMemoryTransport(InMemoryQueue queue) : ITransport
{
    public BrokerAddress BrokerAddress => InMemoryQueue.Address;

    public Task<OperateResult> SendAsync(TransportMessage message)
    {
        queue.Send(message);
        return Task.FromResult(OperateResult.Success);
    }
}

public sealed class InMemoryConsumerClientFactory(InMemoryQueue queue) : IConsumerClientFactory
{
    public Task<IConsumerClient> CreateAsync(string groupName, byte groupConcurrent) =>
        Task.FromResult<IConsumerClient>(new InMemoryConsumerClient(queue.GetGroup(groupName)));
}

/// <summary>Reads its group's queue; a message stays unacknowledged until committed, and goes back to the queue when rejected or left unacknowledged at disposal.</summary>
public sealed class InMemoryConsumerClient : IConsumerClient
{
    private readonly GroupQueue _queue;
    private readonly ConcurrentDictionary<object, TransportMessage> _unacked = new(ReferenceEqualityComparer.Instance);

    internal InMemoryConsumerClient(GroupQueue queue) => _queue = queue;

    public BrokerAddress BrokerAddress => InMemoryQueue.Address;
    public Func<TransportMessage, object, Task> OnMessageCallback { get; set; }
    public Action<LogMessageEventArgs> OnLogCallback { get; set; }

    public Task<ICollection<string>> FetchTopicsAsync(IEnumerable<string> topicNames) =>
        Task.FromResult<ICollection<string>>(topicNames.ToList());

    public Task SubscribeAsync(IEnumerable<string> topics)
    {
        foreach (var topic in topics) _queue.Topics.TryAdd(topic, 0);
        return Task.CompletedTask;
    }

    public async Task ListeningAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        await foreach (var message in _queue.Messages.Reader.ReadAllAsync(cancellationToken))
        {
            var sender = new object();
            _unacked[sender] = message;
            await OnMessageCallback(message, sender);
        }
    }

    public Task CommitAsync(object sender) => Task.FromResult(_unacked.TryRemove(sender, out _));

    public Task RejectAsync(object sender)
    {
        if (_unacked.TryRemove(sender, out var message)) _queue.Messages.Writer.TryWrite(message);
        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync()
    {
        foreach (var sender in _unacked.Keys) RejectAsync(sender);
        return ValueTask.CompletedTask;
    }
}
