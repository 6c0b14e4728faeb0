using Volo.Abp.Domain;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Shop;

/// <summary>
/// The shop's domain: entities, repository contracts and *Manager domain services.
/// </summary>
[DependsOn(typeof(AbpDddDomainModule))]
public class ShopDomainModule : AbpModule
{
}
