/*
 * Record of a connected user's session: connection Id, user identity, time and client details,
 * keyed by its own long Id. It is not an AuditEntity, but the write hook matches by property name,
 * so an insert still gets an Id when it is 0. When a request user exists, the insert also gets
 * that user's TenantId.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>在线用户</summary>
public class OnlineUser : IBaseId, IUserId
{
    [SugarColumn(IsPrimaryKey = true)] public virtual long Id { get; set; }
    [SugarColumn(DefaultValue = "", Length = 255)] public virtual string ConnectionId { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long UserId { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string UserName { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string RealName { get; set; }
    [SugarColumn(DefaultValue = "1753-01-01 00:00:00")] public virtual DateTime Time { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string Ip { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Browser { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string Os { get; set; }
    /// <summary>
    /// IsOnlyIgnoreUpdate keeps TenantId fixed after the insert.
    /// </summary>
    [SugarColumn(DefaultValue = "0", IsOnlyIgnoreUpdate = true)] public virtual long TenantId { get; set; }
}
