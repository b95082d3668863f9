/*
 * Subscription group names for CAP. Each value is its own member name via nameof, so renaming a
 * member changes the group string.
 */
namespace Rendanix.RendanixConstant;

/// <summary>
/// CAP 订阅分组
/// </summary>
public static class CapSubscribeConst
{
    public const string Organization = nameof(Organization);
    public const string Position = nameof(Position);
    public const string UserExtOrganization = nameof(UserExtOrganization);
    public const string Patient = nameof(Patient);
}
