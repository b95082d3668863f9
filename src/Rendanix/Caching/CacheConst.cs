namespace Rendanix.Caching;

/// <summary>缓存键</summary>
public static class CacheConst
{
    /// <summary>用户按钮权限，键为 sys_user_button:{userId}:{appType}</summary>
    public const string KeyUserButton = "sys_user_button:";
    /// <summary>用户可访问的机构 Id，键为 sys_user_org:{userId}</summary>
    public const string KeyUserOrg = "sys_user_org:";
    /// <summary>用户角色的最大数据范围，键为 sys_role_maxDataScope:{userId}</summary>
    public const string KeyRoleMaxDataScope = "sys_role_maxDataScope:";

    /// <summary>用户在某应用下的按钮权限键（在 sys_user_button:{userId} 前缀下）</summary>
    public static string GetKeyUserButton(long userId, string appType) => $"{KeyUserButton}{userId}:{appType}";
}
