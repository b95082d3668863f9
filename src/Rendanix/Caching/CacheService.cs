/*
 * Implements the cache interface over a single in-process NewLife MemoryCache. The ISingleton
 * marker makes one instance shared by the whole process.
 */
using Furion.DependencyInjection;
using NewLife.Caching;

namespace Rendanix.Caching;

/// <summary>进程内缓存（NewLife MemoryCache）</summary>
public class CacheService : ICacheService, ISingleton
{
    private readonly MemoryCache _cache = new();

    public T Get<T>(string key) => _cache.Get<T>(key);
    public bool Set<T>(string key, T value) => _cache.Set(key, value, 0);
    public bool Set<T>(string key, T value, TimeSpan expire) => _cache.Set(key, value, expire);
    public void Remove(string key) => _cache.Remove(key);
    public bool ExistKey(string key) => _cache.ContainsKey(key);
    /// <summary>
    /// Collects matching keys first, then removes them in one call.
    /// </summary>
    public void RemoveByPrefixKey(string prefixKey) => _cache.Remove(GetKeysByPrefixKey(prefixKey).ToArray());
    /// <summary>
    /// The match is ordinal and case-sensitive, and a prefix without a trailing colon also matches
    /// longer ids. "sys_user_button:5" also matches "sys_user_button:50:web". The ContainsKey
    /// filter keeps only keys the cache still reports at the moment of the check.
    /// </summary>
    public List<string> GetKeysByPrefixKey(string prefixKey) =>
        _cache.Keys.Where(k => k.StartsWith(prefixKey, StringComparison.Ordinal) && _cache.ContainsKey(k)).ToList();
}
