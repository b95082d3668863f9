/*
 * Clears the two per-user cache entries that are computed together, the accessible organisation
 * ids and the maximum data scope. Both are keyed by user id alone.
 */
using Furion;

namespace Rendanix.Caching;

/// <summary>缓存工具</summary>
public static class CacheUtil
{
    /// <summary>清除用户的机构 Id 与最大数据范围缓存（两者一同计算）；键不分库，<paramref name="configId"/> 为用户所在库</summary>
    public static void DeleteUserOrgCache(long userId, string configId)
    {
        var cache = App.GetService<ICacheService>();
        // For user 42 this removes "sys_user_org:42" and "sys_role_maxDataScope:42".
        cache.Remove($"{CacheConst.KeyUserOrg}{userId}");
        cache.Remove($"{CacheConst.KeyRoleMaxDataScope}{userId}");
    }
}
