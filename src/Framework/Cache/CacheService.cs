using Microsoft.Extensions.Caching.Memory;
using System.Text.Json;

namespace GALREVAN.Framework.Cache
{
    public interface ICacheService
    {
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);
        void Remove(string key);
    }

    /// <summary>
    /// Keeps each value as JSON, as a shared cache does, so every read hands back a fresh copy. A
    /// null result is not kept.
    /// </summary>
    public class MemoryCacheService : ICacheService
    {
        private readonly IMemoryCache _memoryCache;

        public MemoryCacheService(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            if (_memoryCache.TryGetValue(key, out string? json) && json != null)
                return JsonSerializer.Deserialize<T>(json)!;
            var value = await factory();
            if (value != null)
                _memoryCache.Set(key, JsonSerializer.Serialize(value));
            return value;
        }

        public void Remove(string key)
        {
            _memoryCache.Remove(key);
        }
    }
}
