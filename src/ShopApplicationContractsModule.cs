using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Shop;

/// <summary>
/// The shop's contracts: DTOs and the I*AppService interfaces.
/// </summary>
public class ShopApplicationContractsModule : AbpModule
{
}
