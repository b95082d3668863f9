/*
 * Request bodies carrying a single Id, user Id or tenant Id, a status change, or a notice title
 * and content. DeleteRequest and SetStatusRequest inherit their Id from BaseIdRequest.
 */
namespace Rendanix.Model.Request;

/// <summary>主键请求</summary>
public class BaseIdRequest
{
    public long Id { get; set; }
}

/// <summary>删除请求</summary>
public class DeleteRequest : BaseIdRequest
{
}

/// <summary>设置状态请求</summary>
public class SetStatusRequest : BaseIdRequest
{
    /// <summary>
    /// Carries the new status for the row named by Id.
    /// </summary>
    public BaseStatus Status { get; set; }
}

/// <summary>用户Id请求</summary>
public class UserIdRequest
{
    public long UserId { get; set; }
}

/// <summary>租户Id请求</summary>
public class TenantIdRequest
{
    public long TenantId { get; set; }
}

/// <summary>站内通知公告请求</summary>
public class PublishNoticeRequest
{
    public string Title { get; set; }
    public string Content { get; set; }
}
