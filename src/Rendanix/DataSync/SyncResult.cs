/*
 * Holds the outcome of applying a sync request: the table, the sender's Id, the local business Id,
 * and success or failure. Success and Fail share one private factory.
 */
namespace Rendanix.DataSync;

/// <summary>
/// 同步状态
/// </summary>
public enum SyncStatus
{
    /// <summary>
    /// Fail is 0, so a result whose status was never set reads as a failure.
    /// </summary>
    Fail = 0,
    Success = 1
}

/// <summary>
/// 数据同步结果
/// </summary>
public class SyncResult
{
    public string TableName { get; set; }

    /// <summary>发送方的数据 Id</summary>
    public long Id { get; set; }

    /// <summary>本服务的业务 Id</summary>
    public long BusinessId { get; set; }

    public SyncStatus SyncStatus { get; set; }

    public static SyncResult Success(string tableName, long id, long businessId) => Create(tableName, id, businessId, SyncStatus.Success);

    public static SyncResult Fail(string tableName, long id, long businessId) => Create(tableName, id, businessId, SyncStatus.Fail);

    private static SyncResult Create(string tableName, long id, long businessId, SyncStatus status) =>
        new() { TableName = tableName, Id = id, BusinessId = businessId, SyncStatus = status };
}
