using StackExchange.Redis;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Caching.Extension;

/// <summary>
/// Plain Redis reads beside the distributed cache, for keys that other programs write as strings.
/// </summary>
public interface IRedisDistributedExtension
{
    /// <summary>The string under the key, or null when the key is absent.</summary>
    Task<string?> StringGetAsync(string key);
}

public class RedisDistributedExtension : IRedisDistributedExtension, ITransientDependency
{
    private readonly IConnectionMultiplexer _connection;

    public RedisDistributedExtension(IConnectionMultiplexer connection)
    {
        _connection = connection;
    }

    public async Task<string?> StringGetAsync(string key) => await _connection.GetDatabase().StringGetAsync(key);
}
