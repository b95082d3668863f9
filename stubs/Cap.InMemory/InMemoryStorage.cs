// Stand-in for CAP's database: the published and received message tables and the locks, kept in memory.
using System.Collections.Concurrent;
using DotNetCore.CAP;
using DotNetCore.CAP.Internal;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Monitoring;
using DotNetCore.CAP.Persistence;
using DotNetCore.CAP.Serialization;
using Microsoft.Extensions.Options;

namespace Cap.InMemory;

/// <summary>A stored message row.</summary>
internal sealed record Row(string Id, string Name, string Group, string Version, string Content, DateTime Added,
    DateTime? ExpiresAt, int Retries, StatusName Status);

public sealed class InMemoryStorageInitializer(InMemoryStorage storage) : IStorageInitializer
{
    /// <summary>
    /// These names are fixed here and ignore every option, whereas CAP's database storages build
    /// their table names from a configured schema or prefix.
    /// </summary>
    public string GetPublishedTableName() => "cap.published";
    public string GetReceivedTableName() => "cap.received";
    public string GetLockTableName() => "cap.lock";

    public Task InitializeAsync(CancellationToken cancellationToken)
    {
        // Only the two message tables are created; locks live in the separate _locks dictionary,
        // so nothing is ever added to Tables under the lock table name.
        storage.Tables.TryAdd(GetPublishedTableName(), new());
        storage.Tables.TryAdd(GetReceivedTableName(), new());
        return Task.CompletedTask;
    }
}

public sealed class InMemoryStorage(IOptions<CapOptions> options, ISerializer serializer, ISnowflakeId snowflakeId) : IDataStorage
{
    internal readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Row>> Tables = new();
    private readonly ConcurrentDictionary<string, (string Instance, DateTime Until)> _locks = new();
    private readonly CapOptions _options = options.Value;

    internal ConcurrentDictionary<string, Row> Published => Tables["cap.published"];
    internal ConcurrentDictionary<string, Row> Received => Tables["cap.received"];

    internal MediumMessage ToMedium(Row row) => new()
    {
        DbId = row.Id, Origin = serializer.Deserialize(row.Content), Content = row.Content,
        Added = row.Added, ExpiresAt = row.ExpiresAt, Retries = row.Retries
    };

    private MediumMessage Store(ConcurrentDictionary<string, Row> table, string id, string name, string group, Message content)
    {
        var message = new MediumMessage
        {
            DbId = id, Origin = content, Content = serializer.Serialize(content), Added = DateTime.Now, Retries = 0
        };
        table[id] = new Row(id, name, group, _options.Version, message.Content, message.Added, null, 0, StatusName.Scheduled);
        return message;
    }

    private static void Change(ConcurrentDictionary<string, Row> table, string id, Func<Row, Row> change)
    {
        while (table.TryGetValue(id, out var row) && !table.TryUpdate(id, change(row), row)) { }
    }

    private Task ChangeStateAsync(ConcurrentDictionary<string, Row> table, MediumMessage message, StatusName state)
    {
        var content = serializer.Serialize(message.Origin);
        Change(table, message.DbId, r => r with { Status = state, Content = content, Retries = message.Retries, ExpiresAt = message.ExpiresAt });
        return Task.CompletedTask;
    }

    public Task<bool> AcquireLockAsync(string key, TimeSpan ttl, string instance, CancellationToken token = default)
    {
        var now = DateTime.Now;
        var held = _locks.AddOrUpdate(key, _ => (instance, now + ttl),
            (_, old) => old.Until < now || old.Instance == instance ? (instance, now + ttl) : old);
        return Task.FromResult(held.Instance == instance);
    }

    public Task ReleaseLockAsync(string key, string instance, CancellationToken token = default)
    {
        if (_locks.TryGetValue(key, out var held) && held.Instance == instance) _locks.TryRemove(KeyValuePair.Create(key, held));
        return Task.CompletedTask;
    }

    public Task RenewLockAsync(string key, TimeSpan ttl, string instance, CancellationToken token = default)
    {
        if (_locks.TryGetValue(key, out var held) && held.Instance == instance) _locks.TryUpdate(key, (instance, held.Until + ttl), held);
        return Task.CompletedTask;
    }

    public Task ChangePublishStateToDelayedAsync(string[] ids)
    {
        foreach (var id in ids) Change(Published, id, r => r with { Status = StatusName.Delayed });
        return Task.CompletedTask;
    }

    /// <summary>
    /// The transaction argument is ignored here, while the database storages change the row inside
    /// the given transaction.
    /// </summary>
    public Task ChangePublishStateAsync(MediumMessage message, StatusName state, object transaction = null) =>
        ChangeStateAsync(Published, message, state);

    public Task ChangeReceiveStateAsync(MediumMessage message, StatusName state) => ChangeStateAsync(Received, message, state);

    /// <summary>
    /// The transaction argument is ignored and the row is written at once, unlike CAP's database
    /// storages, which insert it inside the given transaction so it commits or rolls back with the
    /// caller's data.
    /// </summary>
    public Task<MediumMessage> StoreMessageAsync(string name, Message content, object transaction = null) =>
        Task.FromResult(Store(Published, content.GetId(), name, null, content));

    public Task StoreReceivedExceptionMessageAsync(string name, string group, string content)
    {
        var id = snowflakeId.NextId().ToString();
        var now = DateTime.Now;
        Received[id] = new Row(id, name, group, _options.Version, content, now,
            now.AddSeconds(_options.FailedMessageExpiredAfter), _options.FailedRetryCount, StatusName.Failed);
        return Task.CompletedTask;
    }

    public Task<MediumMessage> StoreReceivedMessageAsync(string name, string group, Message content) =>
        Task.FromResult(Store(Received, snowflakeId.NextId().ToString(), name, group, content));

    public Task<int> DeleteExpiresAsync(string table, DateTime timeout, int batchCount = 1000, CancellationToken token = default)
    {
        var rows = Tables[table];
        var expired = rows.Values.Where(r => r.ExpiresAt < timeout).Take(batchCount).ToList();
        return Task.FromResult(expired.Count(r => rows.TryRemove(KeyValuePair.Create(r.Id, r))));
    }

    private IEnumerable<MediumMessage> NeedRetry(ConcurrentDictionary<string, Row> table, TimeSpan lookbackSeconds)
    {
        var before = DateTime.Now - lookbackSeconds;
        return table.Values.Where(r => r.Retries < _options.FailedRetryCount && r.Version == _options.Version && r.Added < before
                && r.Status is StatusName.Failed or StatusName.Scheduled)
            .Select(ToMedium).ToList();
    }

    public Task<IEnumerable<MediumMessage>> GetPublishedMessagesOfNeedRetry(TimeSpan lookbackSeconds) =>
        Task.FromResult(NeedRetry(Published, lookbackSeconds));

    public Task<IEnumerable<MediumMessage>> GetReceivedMessagesOfNeedRetry(TimeSpan lookbackSeconds) =>
        Task.FromResult(NeedRetry(Received, lookbackSeconds));

    /// <summary>Hands over the delayed messages due within two minutes and the queued ones left over a minute.</summary>
    public Task ScheduleMessagesOfDelayedAsync(Func<object, IEnumerable<MediumMessage>, Task> scheduleTask, CancellationToken token = default)
    {
        var now = DateTime.Now;
        var due = Published.Values.Where(r => r.Version == _options.Version &&
                (r.Status == StatusName.Delayed && r.ExpiresAt < now.AddMinutes(2) || r.Status == StatusName.Queued && r.ExpiresAt < now.AddMinutes(-1)))
            .Take(_options.SchedulerBatchSize).Select(ToMedium).ToList();
        // The first argument given to scheduleTask is always null here, while the database
        // storages pass the transaction that holds the selected rows.
        return scheduleTask(null, due);
    }

    public Task<int> DeleteReceivedMessageAsync(long id) => Task.FromResult(Received.TryRemove(id.ToString(), out _) ? 1 : 0);

    public Task<int> DeletePublishedMessageAsync(long id) => Task.FromResult(Published.TryRemove(id.ToString(), out _) ? 1 : 0);

    public IMonitoringApi GetMonitoringApi() => new InMemoryMonitoringApi(this);
}

public sealed class InMemoryMonitoringApi(InMemoryStorage storage) : IMonitoringApi
{
    private ConcurrentDictionary<string, Row> Table(MessageType type) => type == MessageType.Publish ? storage.Published : storage.Received;

    private int Count(MessageType type, StatusName status) => Table(type).Values.Count(r => r.Status == status);

    private static MediumMessage Find(InMemoryStorage storage, ConcurrentDictionary<string, Row> table, long id) =>
        table.TryGetValue(id.ToString(), out var row) ? storage.ToMedium(row) : null;

    public Task<MediumMessage> GetPublishedMessageAsync(long id) => Task.FromResult(Find(storage, storage.Published, id));

    public Task<MediumMessage> GetReceivedMessageAsync(long id) => Task.FromResult(Find(storage, storage.Received, id));

    public Task<StatisticsDto> GetStatisticsAsync() => Task.FromResult(new StatisticsDto
    {
        PublishedSucceeded = Count(MessageType.Publish, StatusName.Succeeded),
        PublishedFailed = Count(MessageType.Publish, StatusName.Failed),
        PublishedDelayed = Count(MessageType.Publish, StatusName.Delayed),
        ReceivedSucceeded = Count(MessageType.Subscribe, StatusName.Succeeded),
        ReceivedFailed = Count(MessageType.Subscribe, StatusName.Failed)
    });

    /// <summary>Filters by status, name, group and content; <see cref="MessageQueryDto.CurrentPage"/> counts from 0.</summary>
    public Task<PagedQueryResult<MessageDto>> GetMessagesAsync(MessageQueryDto query)
    {
        var rows = Table(query.MessageType).Values
            .Where(r => string.IsNullOrEmpty(query.StatusName) || string.Equals(r.Status.ToString(), query.StatusName, StringComparison.OrdinalIgnoreCase))
            .Where(r => string.IsNullOrEmpty(query.Name) || r.Name == query.Name)
            .Where(r => string.IsNullOrEmpty(query.Group) || r.Group == query.Group)
            .Where(r => string.IsNullOrEmpty(query.Content) || r.Content.Contains(query.Content))
            .OrderByDescending(r => r.Added).ToList();
        return Task.FromResult(new PagedQueryResult<MessageDto>
        {
            Items = rows.Skip(query.CurrentPage * query.PageSize).Take(query.PageSize).Select(r => new MessageDto
            {
                Id = r.Id, Version = r.Version, Group = r.Group, Name = r.Name, Content = r.Content, Added = r.Added,
                ExpiresAt = r.ExpiresAt, Retries = r.Retries, StatusName = r.Status.ToString()
            }).ToList(),
            Totals = rows.Count, PageIndex = query.CurrentPage, PageSize = query.PageSize
        });
    }

    public ValueTask<int> PublishedFailedCount() => ValueTask.FromResult(Count(MessageType.Publish, StatusName.Failed));
    public ValueTask<int> PublishedSucceededCount() => ValueTask.FromResult(Count(MessageType.Publish, StatusName.Succeeded));
    public ValueTask<int> ReceivedFailedCount() => ValueTask.FromResult(Count(MessageType.Subscribe, StatusName.Failed));
    public ValueTask<int> ReceivedSucceededCount() => ValueTask.FromResult(Count(MessageType.Subscribe, StatusName.Succeeded));

    public Task<IDictionary<DateTime, int>> HourlySucceededJobs(MessageType type) => Hourly(type, StatusName.Succeeded);
    public Task<IDictionary<DateTime, int>> HourlyFailedJobs(MessageType type) => Hourly(type, StatusName.Failed);

    /// <summary>Counts per hour over the last 24 hours.</summary>
    private Task<IDictionary<DateTime, int>> Hourly(MessageType type, StatusName status)
    {
        var now = DateTime.Now;
        var last = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
        var rows = Table(type).Values.Where(r => r.Status == status).ToList();
        IDictionary<DateTime, int> result = Enumerable.Range(0, 24).Select(i => last.AddHours(-i))
            .ToDictionary(h => h, h => rows.Count(r => r.Added >= h && r.Added < h.AddHours(1)));
        return Task.FromResult(result);
    }
}
