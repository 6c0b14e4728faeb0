/*
 * Registers ShopDbContext with the dependency container in two steps. It is first added as an EF
 * Core context on MySQL/MariaDB, using the "Default" connection string. It is then added to ABP,
 * which supplies the repositories.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

[DependsOn(
    typeof(ShopDomainModule),
    typeof(AbpEntityFrameworkCoreModule)
    )]
public class ShopEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
        // The server version is passed in explicitly, so the provider does not have to detect it
        // from a live server.
        context.Services.AddDbContext<ShopDbContext>(options => options.UseMySql(connectionString, new MariaDbServerVersion(new Version(10, 11))));
        // With includeAllEntities: true, even entities that are not aggregate roots get a default
        // repository. These sit beside the custom repositories below.
        context.Services.AddAbpDbContext<ShopDbContext>(options => options.AddDefaultRepositories(includeAllEntities: true));
    }
}
