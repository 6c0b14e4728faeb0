/*
 * Base for shop application services; it sets the shop localization resource and points
 * ObjectMapper at ShopApplicationModule's mapper.
 */
using QuaviNia.XTime.Shop.Localization;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop
{
    public abstract class ShopAppService : ApplicationService
    {
        protected ShopAppService()
        {
            LocalizationResource = typeof(ShopResource);
            ObjectMapperContext = typeof(ShopApplicationModule);
        }
    }
}
