/*
 * Generates increasing long ids within one process from milliseconds since 2020-01-01 UTC, shifted
 * left 12 bits. A lock serialises calls. If the computed value does not exceed the last one handed
 * out, the last one plus one is returned, so ids keep rising even within one millisecond or when
 * the clock steps back.
 */
namespace Rendanix.DataAccess;

/// <summary>雪花式 Id：毫秒时间戳 &lt;&lt; 12 | 序号，单进程内唯一且递增</summary>
public static class IdGenerator
{
    private static readonly DateTime Epoch = new(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static readonly object Sync = new();
    private static long _last;

    public static long NextId()
    {
        lock (Sync)
        {
            var id = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds << 12;
            _last = id > _last ? id : _last + 1;
            return _last;
        }
    }
}
