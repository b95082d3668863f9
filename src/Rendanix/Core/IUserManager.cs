/*
 * Defines the current-user contract and reads it from the claims of the current HTTP request.
 * Every string property falls back to an empty string, and every numeric property falls back to 0,
 * when there is no request, no user or no matching claim. The IScoped marker gives the
 * implementation a per-scope lifetime.
 */
using Microsoft.AspNetCore.Http;

namespace Rendanix.Core;

/// <summary>
/// 当前登录用户
/// </summary>
public interface IUserManager
{
    long UserId { get; }
    string Account { get; }
    string RealName { get; }
    long TenantId { get; }
    long OrgId { get; }
    AccountTypeEnum AccountType { get; }
    /// <summary>是否超级管理员</summary>
    bool SuperAdmin { get; }
}

/// <summary>
/// 从当前请求的声明读取登录用户
/// </summary>
public class UserManager : IUserManager, IScoped
{
    private readonly IHttpContextAccessor _accessor;

    public UserManager(IHttpContextAccessor accessor) => _accessor = accessor;

    private string Claim(string type) => _accessor.HttpContext?.User?.FindFirst(type)?.Value ?? string.Empty;

    /// <summary>
    /// A non-numeric claim value is treated like a missing one and gives 0.
    /// </summary>
    private long LongClaim(string type) => long.TryParse(Claim(type), out var v) ? v : 0;

    public long UserId => LongClaim("UserId");
    public string Account => Claim("Account");
    public string RealName => Claim("RealName");
    public long TenantId => LongClaim("TenantId");
    public long OrgId => LongClaim("OrgId");
    /// <summary>
    /// The claim is parsed as a long and narrowed to int before the enum cast. A missing claim
    /// yields the enum value 0.
    /// </summary>
    public AccountTypeEnum AccountType => (AccountTypeEnum)(int)LongClaim("AccountType");
    public bool SuperAdmin => AccountType == AccountTypeEnum.SuperAdmin;
}
