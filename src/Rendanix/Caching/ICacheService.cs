namespace Rendanix.Caching;

/// <summary>缓存服务</summary>
public interface ICacheService
{
    /// <summary>取值，没有时为默认值</summary>
    T Get<T>(string key);
    /// <summary>存值，永不过期</summary>
    bool Set<T>(string key, T value);
    /// <summary>存值，在 <paramref name="expire"/> 后过期</summary>
    bool Set<T>(string key, T value, TimeSpan expire);
    void Remove(string key);
    bool ExistKey(string key);
    /// <summary>删除以 <paramref name="prefixKey"/> 开头的全部键</summary>
    void RemoveByPrefixKey(string prefixKey);
    /// <summary>以 <paramref name="prefixKey"/> 开头的全部键</summary>
    List<string> GetKeysByPrefixKey(string prefixKey);
}
