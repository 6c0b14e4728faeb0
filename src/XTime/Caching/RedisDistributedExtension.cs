using StackExchange.Redis;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Caching.Extension;

/// <summary>
/// Plain Redis beside the distributed cache: strings that other programs read or write, single-use tokens, and
/// streams that workers consume.
/// </summary>
public interface IRedisDistributedExtension
{
    /// <summary>The string under the key, or null when the key is absent.</summary>
    Task<string?> StringGetAsync(string key);

    /// <summary>Sets the string for the given time; whether it was set.</summary>
    Task<bool> StringSetAsync(string key, string value, TimeSpan expiry);

    /// <summary>
    /// Takes the token under the key if it is the given one: 1 when it was (and is now gone), 0 otherwise.
    /// </summary>
    Task<int> CheckOrderSignAsync(string key, string sign);

    /// <summary>Appends one entry with the fields to the stream.</summary>
    Task StreamAddManyAsync(string key, List<NameValueEntry> values);
}

public class RedisDistributedExtension : IRedisDistributedExtension, ITransientDependency
{
    // Compare and delete in one step, so that a token serves one request only.
    private const string TakeIfEqual = "if redis.call('GET', KEYS[1]) == ARGV[1] then return redis.call('DEL', KEYS[1]) else return 0 end";

    private readonly IConnectionMultiplexer _connection;

    public RedisDistributedExtension(IConnectionMultiplexer connection)
    {
        _connection = connection;
    }

    public async Task<string?> StringGetAsync(string key) => await _connection.GetDatabase().StringGetAsync(key);

    public Task<bool> StringSetAsync(string key, string value, TimeSpan expiry) => _connection.GetDatabase().StringSetAsync(key, value, expiry);

    public async Task<int> CheckOrderSignAsync(string key, string sign) =>
        (int)await _connection.GetDatabase().ScriptEvaluateAsync(TakeIfEqual, new RedisKey[] { key }, new RedisValue[] { sign });

    public Task StreamAddManyAsync(string key, List<NameValueEntry> values) => _connection.GetDatabase().StreamAddAsync(key, values.ToArray());
}
