/*
 * Keeps values by key, each with its own lifetime. Expiry is checked lazily, so an old entry stays
 * stored until Get finds it expired and removes it.
 */
namespace TellaVio.Web.Libs;

public class Cache<TKey, TValue>
{
    private readonly Dictionary<TKey, CacheItem<TValue>>
        _cache = new Dictionary<TKey, CacheItem<TValue>>();

    /// <summary>
    /// Storing under an existing key replaces it and restarts its lifetime.
    /// </summary>
    public void Store(TKey key, TValue value, TimeSpan expiresAfter)
    {
        _cache[key] = new CacheItem<TValue>(value, expiresAfter);
    }

    /// <summary>
    /// Missing and expired keys both return default; an entry stored for 5 minutes is already gone
    /// when read exactly 5 minutes later, because the test is &gt;=.
    /// </summary>
    public TValue Get(TKey key)
    {
        if (!_cache.ContainsKey(key))
        {
            return default;
        }

        var item = _cache[key];
        if (DateTimeOffset.Now - item.Created >= item.ExpiresAfter)
        {
            _cache.Remove(key);
            return default;
        }

        return item.Value;
    }

    public class CacheItem<T>
    {
        public CacheItem(T value, TimeSpan expiresAfter)
        {
            this.Value = value;
            this.ExpiresAfter = expiresAfter;
        }

        internal DateTimeOffset Created { get; } = DateTimeOffset.Now;

        public T Value { get; }

        internal TimeSpan ExpiresAfter { get; }
    }
}
