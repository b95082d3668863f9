namespace Rendanix.DataSync;

/// <summary>
/// 数据同步请求
/// </summary>
/// <typeparam name="T">同步的数据</typeparam>
public class SyncRequest<T>
{
    /// <summary>发送方的数据 Id</summary>
    public long Id { get; set; }

    /// <summary>本服务的业务 Id</summary>
    public long BusinessId { get; set; }

    /// <summary>表名</summary>
    public string TableName { get; set; }

    /// <summary>是否删除</summary>
    public bool IsDeleted { get; set; }

    /// <summary>同步的数据</summary>
    public T Data { get; set; }

    /// <summary>同步结果的事件名，为空时不回发结果</summary>
    public string ResultEventId { get; set; }
}
