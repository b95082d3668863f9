/*
 * Keeps a table of live SignalR connections in step with who is connected. When a client connects,
 * the hub reads the caller's claims and request headers and inserts one OnlineUser row keyed by
 * the connection id. When the connection drops, it deletes that row. The claim-reading helper and
 * the two marker tables feed the insert. The two public constants name client-side methods that
 * are invoked elsewhere by these names.
 */
using Rendanix.DataAccess.SqlSugar;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using OnlineUser = Rendanix.UserCenter.DataEntity.OnlineUser;

namespace Rendanix.UserCenter.Hub
{
    /// <summary>
    /// 在线用户集线器：每个连接记录一条在线用户，断开时删除
    /// </summary>
    public class OnlineUserHub : Microsoft.AspNetCore.SignalR.Hub
    {
        /// <summary>
        /// 客户端方法：强制下线
        /// </summary>
        public const string ForceOffline = "ForceOffline";

        /// <summary>
        /// 客户端方法：通知公告
        /// </summary>
        public const string PublishNotice = "PublishNotice";

        /// <summary>
        /// First match wins, so the order matters. Edge and Opera user agents also contain
        /// "Chrome/", and Chrome's contains "Safari/". For example, "...Chrome/120 Safari/537
        /// Edg/120" resolves to Edge only because "Edg/" is checked first.
        /// </summary>
        private static readonly (string Marker, string Name)[] Browsers =
            [("Edg/", "Edge"), ("OPR/", "Opera"), ("Firefox/", "Firefox"), ("Chrome/", "Chrome"), ("Safari/", "Safari"), ("MSIE", "IE"), ("Trident/", "IE")];

        /// <summary>
        /// Android agents also contain "Linux", and iPhone/iPad agents contain "like Mac OS X".
        /// Those entries therefore come before the broader macOS and Linux markers.
        /// </summary>
        private static readonly (string Marker, string Name)[] Systems =
            [("Windows", "Windows"), ("Android", "Android"), ("iPhone", "iOS"), ("iPad", "iOS"), ("Mac OS X", "macOS"), ("Linux", "Linux")];

        private readonly ISqlSugarRepository<OnlineUser> _repository;

        public OnlineUserHub(ISqlSugarRepository<OnlineUser> repository) => _repository = repository;

        /// <summary>
        /// 连接建立：记录在线用户
        /// </summary>
        public override async Task OnConnectedAsync()
        {
            // GetHttpContext can return null. In that case request is null and the user agent,
            // forwarded address and IP all fall back to empty strings.
            var request = Context.GetHttpContext()?.Request;
            var userAgent = request?.Headers.UserAgent.ToString() ?? "";
            var forwarded = request?.Headers["X-Forwarded-For"].ToString().Split(',')[0].Trim();
            // FirstOrDefault over the tuple arrays returns a default tuple with a null Name when
            // nothing matches, hence the ?? "" fallbacks. Time is local server time.
            await _repository.InsertAsync(new OnlineUser
            {
                ConnectionId = Context.ConnectionId,
                UserId = ClaimLong("UserId"),
                UserName = Context.User?.FindFirst("Account")?.Value ?? "",
                RealName = Context.User?.FindFirst("RealName")?.Value ?? "",
                TenantId = ClaimLong("TenantId"),
                Time = DateTime.Now,
                Ip = string.IsNullOrEmpty(forwarded) ? request?.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "" : forwarded,
                Browser = Browsers.FirstOrDefault(b => userAgent.Contains(b.Marker)).Name ?? "",
                Os = Systems.FirstOrDefault(s => userAgent.Contains(s.Marker)).Name ?? ""
            }, CancellationToken.None);
            await base.OnConnectedAsync();
        }

        /// <summary>
        /// 连接断开：删除在线用户
        /// </summary>
        public override async Task OnDisconnectedAsync(Exception exception)
        {
            // Copying the id into a local makes the delete expression capture a plain string
            // rather than the hub context.
            var connectionId = Context.ConnectionId;
            // Only this connection's row is removed. A user with several open connections keeps
            // their other rows.
            await _repository.DeleteAsync(u => u.ConnectionId == connectionId, CancellationToken.None);
            await base.OnDisconnectedAsync(exception);
        }

        /// <summary>
        /// A missing or non-numeric claim gives 0, not an exception.
        /// </summary>
        private long ClaimLong(string type) => long.TryParse(Context.User?.FindFirst(type)?.Value, out var value) ? value : 0;
    }
}
