// Stand-in for ABP's Volo.Abp.Caching (package not served): the typed distributed cache the project calls, kept
// as JSON in the host's IDistributedCache (Redis).
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Caching
{
    public class AbpCachingModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton(typeof(IDistributedCache<>), typeof(DistributedCache<>));
        }
    }

    public interface IDistributedCache<TCacheItem> where TCacheItem : class
    {
        /// <summary>The cached item of the key, or the factory's item, cached under the key unless it is null.</summary>
        Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions> optionsFactory = null);

        Task RemoveAsync(string key);
    }

    /// <summary>Keys are prefixed with the item type's name, so two item types never share a key.</summary>
    public class DistributedCache<TCacheItem> : IDistributedCache<TCacheItem> where TCacheItem : class
    {
        private readonly IDistributedCache _cache;

        public DistributedCache(IDistributedCache cache)
        {
            _cache = cache;
        }

        public async Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions> optionsFactory = null)
        {
            var fullKey = FullKey(key);
            var cached = await _cache.GetAsync(fullKey).ConfigureAwait(false);
            if (cached != null)
            {
                return JsonSerializer.Deserialize<TCacheItem>(cached);
            }

            var item = await factory().ConfigureAwait(false);
            if (item != null)
            {
                await _cache.SetAsync(fullKey, JsonSerializer.SerializeToUtf8Bytes(item), optionsFactory?.Invoke() ?? new DistributedCacheEntryOptions()).ConfigureAwait(false);
            }

            return item;
        }

        public Task RemoveAsync(string key) => _cache.RemoveAsync(FullKey(key));

        private static string FullKey(string key) => $"c:{typeof(TCacheItem).FullName},k:{key}";
    }
}
