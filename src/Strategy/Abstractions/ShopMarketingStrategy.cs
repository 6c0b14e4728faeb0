using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Strategy;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Shop.Shop.Strategy
{
    /// <summary>
    /// A promotion's pricing: it adds the priced lines to the promotion's NewShopOrderGoodsDto and answers "ok",
    /// or answers "" when the promotion refuses the lines.
    /// </summary>
    public interface IShopMarketingStrategy
    {
        Task<string> Calculate(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo);
    }

    /// <summary>
    /// Prices a promotion's lines with the strategy set on it.
    /// </summary>
    public interface IShopMarketingService : ITransientDependency
    {
        IShopMarketingStrategy GetShopMarketingStrategy();

        void SetShopMarketingStrategy(IShopMarketingStrategy shopMarketingStrategy);

        Task<string> DoCalculate(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo);
    }
}

namespace QuaviNia.XTime.Shop.Strategy
{
    /// <summary>
    /// The base of the promotion strategies: Calculate runs the promotion's own pricing, DoMarketingSubPrice.
    /// Each strategy is made anew for the order that asks for it.
    /// </summary>
    public abstract class AbstractShopMarketingStrategy : IShopMarketingStrategy, ITransientDependency
    {
        public Task<string> Calculate(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo) => DoMarketingSubPrice(shopOrderGoodsMarketingInfo);

        public abstract Task<string> DoMarketingSubPrice(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo);
    }
}
