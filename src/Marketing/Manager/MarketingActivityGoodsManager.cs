using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Rules over a promotion's goods rows.
/// </summary>
public class MarketingActivityGoodsManager : DomainService
{
    /// <summary>
    /// The SKUs of the promotion's rows that other promotions also hold.
    /// </summary>
    public List<Guid> SetExistSkuToMarketingActivity(List<MarketingActivityGoods> marketingActivityGoods, List<Guid> otherSkuIds, Marketing marketing) =>
        marketingActivityGoods.Where(x => x.MarketingId == marketing.Id && otherSkuIds.Contains(x.SkuId)).Select(x => x.SkuId).Distinct().ToList();

    /// <summary>
    /// A goods row of the promotion (the older admin's form), not saved: the SKU at its present price, discount and
    /// promotion stock; isDefault marks the lowest-priced SKU of its goods.
    /// </summary>
    public Task<MarketingActivityGoods> CreateAsync(Guid siteId, string siteCode, Guid channelId, string channelCode, Guid marketingId, ShopMarketingType type,
        Guid? marketingSessionId, ShopMarketingGoodType goodType, int discountType, Guid goodsId, Guid skuId, decimal discount, decimal reduceMoney,
        decimal presentPrice, int stock, string htmlUrl, int sort, bool isDefault, int discountLevel) =>
        Task.FromResult(new MarketingActivityGoods(marketingId, goodsId, goodType, skuId, 0)
        {
            SiteId = siteId, SiteCode = siteCode, ChannelId = channelId, ChannelCode = channelCode, Type = type, MarketingSessionId = marketingSessionId,
            DiscountType = discountType, Discount = discount, ReduceMoney = reduceMoney, PresentPrice = presentPrice, Stock = stock, HtmlUrl = htmlUrl,
            Sort = sort, IsDefault = isDefault, DiscountLevel = discountLevel
        });

    /// <summary>
    /// Takes count out of the row's promotion stock for a payment, or puts it back for a restock.
    /// </summary>
    public Task UpdateStockAsync(MarketingActivityGoods marketingActivityGoods, int count, GoodsStockAdjustmentType type)
    {
        marketingActivityGoods.Stock += type == GoodsStockAdjustmentType.Payment ? -count : count;
        return Task.CompletedTask;
    }
}
