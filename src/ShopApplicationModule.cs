/*
 * Sets up the shop application module. Before services register, it hooks an order-sign
 * interceptor registrar. It then stores the app configuration in ConfigHelper and registers an
 * AutoMapper object mapper for this module, loading the profiles in its assembly without
 * validation.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain;
using Volo.Abp.Identity;
using Volo.Abp.Modularity;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Shop.Interceptor;
using QuaviNia.XTime.Site;

namespace QuaviNia.XTime.Shop;

[DependsOn(
    typeof(ShopDomainModule),
    typeof(ShopApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpIdentityApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(SiteApplicationModule)
    )]
public class ShopApplicationModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        // The callback runs for each service registered after this point, so it is hooked here in
        // pre-configuration to see registrations made during ConfigureServices.
        context.Services.OnRegistered(ShopOrderSignInterceptorRegistrar.RegisterIfNeeded);
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Static assignment: code reading ConfigHelper.Configuration gets a value only after this
        // module has been configured.
        ConfigHelper.Configuration = context.Services.GetConfiguration();
        context.Services.AddAutoMapperObjectMapper<ShopApplicationModule>();

        Configure<AbpAutoMapperOptions>(options =>
        {
            options.AddMaps<ShopApplicationModule>(false); // Add the 'false' to disable validation for this module.
        });
    }
}
