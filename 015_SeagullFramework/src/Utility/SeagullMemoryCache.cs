/*
 * Static helpers over the process-wide MemoryCache.Default, so every caller in the process shares
 * the same entries.
 */
using System.Runtime.Caching;
using System;

namespace Seagull.Framework.Utility
{
    public class SeagullMemoryCache
    {
        // Used for caching system-wide information that is used across databases.
        private readonly static ObjectCache _cache = MemoryCache.Default;
        public static T Get<T>(string key) where T : class
        {
            // A missing key gives null, and a stored object of the wrong type throws
            // InvalidCastException here, which is caught and also turned into null.
            try { return (T)_cache[key]; }
            catch { return null; }
        }

        public static void Add(object objectToCache, string key, DateTimeOffset expiration)
        {
            // ObjectCache.Add leaves any existing entry for the key unchanged. Its result is
            // ignored, so the new object is silently dropped.
            _cache.Add(key, objectToCache, expiration, null);
        }

        public static void Remove(string key)
        {
            _cache.Remove(key, null);
        }
    }
}
