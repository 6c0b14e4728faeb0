using Medallion.Threading;
using Medallion.Threading.Redis;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Payments.Transfer;
using QuaviNia.XTime.Shop.EntityFrameworkCore;
using QuaviNia.XTime.Shop.Shop;
using RedLockNet;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;
using Volo.Abp;
using Volo.Abp.Castle;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Shop.Example;

/// <summary>
/// The host's part: the shop with its database, Redis as the distributed cache and for RedLock locks, the
/// request's HttpContext, the payment transfer and user platform points stand-ins, and interception of service calls; the schema is made from the model at start.
/// </summary>
[DependsOn(
    typeof(ShopApplicationModule),
    typeof(ShopEntityFrameworkCoreModule),
    typeof(AbpCastleCoreModule)
    )]
public class ShopExampleModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();
        context.Services.AddSingleton<IConnectionMultiplexer>(_ => ConnectionMultiplexer.Connect(configuration["Redis:Configuration"]));
        context.Services.AddStackExchangeRedisCache(options => options.Configuration = configuration["Redis:Configuration"]);
        context.Services.AddHttpContextAccessor();
        context.Services.AddHttpClient();
        context.Services.AddSingleton<IDistributedLockFactory>(_ => RedLockFactory.Create(new List<RedLockMultiplexer> { ConnectionMultiplexer.Connect(configuration["Redis:Configuration"]) }));
        context.Services.AddSingleton<IDistributedLockProvider>(_ => new RedisDistributedSynchronizationProvider(ConnectionMultiplexer.Connect(configuration["Redis:Configuration"]).GetDatabase()));
        context.Services.AddSingleton<ITransferClient, StandInTransferClient>();
        context.Services.AddSingleton<IExtensionIntegralDetailsService, StandInExtensionIntegralDetailsService>();
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        using var scope = context.ServiceProvider.CreateScope();
        scope.ServiceProvider.GetRequiredService<ShopDbContext>().Database.EnsureCreated();
    }
}
