using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing
{
    public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
    {
    }
}
