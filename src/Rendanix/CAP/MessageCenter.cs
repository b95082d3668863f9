using DotNetCore.CAP;
using Furion;
using Rendanix.DataSync;

namespace Rendanix.CAP;

/// <summary>
/// 消息中心：通过 CAP 发布消息
/// </summary>
public static class MessageCenter
{
    /// <summary>
    /// 以 <paramref name="resultEventId"/> 为消息名发布同步结果；为空时不发布
    /// </summary>
    public static Task PublishSyncResultAsync(string resultEventId, SyncResult result, CancellationToken cancellationToken = default) =>
        string.IsNullOrWhiteSpace(resultEventId)
            ? Task.CompletedTask
            : App.GetRequiredService<ICapPublisher>().PublishAsync(resultEventId, result, cancellationToken: cancellationToken);
}
