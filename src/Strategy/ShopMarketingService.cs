/*
 * Holds one marketing strategy and forwards order pricing to it; SetShopMarketingStrategy must run
 * before DoCalculate, and the instance keeps whichever strategy was set last.
 */
using System.Threading.Tasks;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Strategy;

namespace QuaviNia.XTime.Shop.Strategy
{
    public class ShopMarketingService : IShopMarketingService
    {
        private IShopMarketingStrategy _shopMarketingStrategy;

        public IShopMarketingStrategy GetShopMarketingStrategy()
        {
            return this._shopMarketingStrategy;
        }


        public void SetShopMarketingStrategy(IShopMarketingStrategy shopMarketingStrategy)
        {
            this._shopMarketingStrategy = shopMarketingStrategy;
        }
        
        public Task<string> DoCalculate(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo)
        {
            // With no strategy set, the field is null and this throws NullReferenceException.
            return _shopMarketingStrategy.Calculate(shopOrderGoodsMarketingInfo);
        }
    }
}
