using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;
using Volo.Abp.Guids;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes and changes promotions; the caller saves them through IMarketingRepository. A promotion's goods rows
/// are replaced here directly.
/// </summary>
public class MarketingManager : DomainService
{
    private readonly IMarketingActivityGoodsRepository _marketingActivityGoodsRepository;
    private readonly IGuidGenerator _guidGenerator;

    public MarketingManager(IMarketingActivityGoodsRepository marketingActivityGoodsRepository, IGuidGenerator guidGenerator)
    {
        _marketingActivityGoodsRepository = marketingActivityGoodsRepository;
        _guidGenerator = guidGenerator;
    }

    /// <summary>
    /// A new promotion of the app, with its id, so that goods rows can name it before it is saved.
    /// </summary>
    public async Task<Marketing> CreateAsync(Guid appId, string title, DateTime startTime, DateTime endTime, ShopMarketingType type, int discountType,
        ShopMarketingGoodsJoinType goodsJoinType, bool showOriginGoodsPrice, List<string> siteIds, bool showOrderPromotionTip, Status status, string config)
    {
        var marketing = new Marketing(_guidGenerator.Create()) { AppId = appId, Type = type };
        await UpdateAsync(marketing, title, startTime, endTime, discountType, goodsJoinType, showOriginGoodsPrice, siteIds, showOrderPromotionTip, status, config);
        return marketing;
    }

    public Task UpdateAsync(Marketing marketing, string title, DateTime startTime, DateTime endTime, int discountType, ShopMarketingGoodsJoinType goodsJoinType,
        bool showOriginGoodsPrice, List<string> siteIds, bool showOrderPromotionTip, Status status, string config)
    {
        marketing.Title = title;
        marketing.StartTime = startTime;
        marketing.EndTime = endTime;
        marketing.DiscountType = discountType;
        marketing.GoodsJoinType = goodsJoinType;
        marketing.ShowOriginGoodsPrice = showOriginGoodsPrice;
        marketing.SiteIds = siteIds ?? new List<string>();
        marketing.ShowOrderPromotionTip = showOrderPromotionTip;
        marketing.Status = status;
        marketing.Config = config;
        return Task.CompletedTask;
    }

    public Task UpdateStatusAsync(Marketing marketing, Status status)
    {
        marketing.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces the promotion's goods rows by the goods or SKUs given (none: no rows).
    /// </summary>
    public async Task UpdateMarketingGoodsSkuAsync(Guid marketingId, ShopMarketingType type, List<(ShopMarketingGoodType goodType, Guid putGoodId, Guid skuId, int goodsLimitNum)> goods)
    {
        await _marketingActivityGoodsRepository.DeleteAsync(x => x.MarketingId == marketingId);
        await _marketingActivityGoodsRepository.InsertManyAsync((goods ?? new()).Select(x => new MarketingActivityGoods(marketingId, x.putGoodId, x.goodType, x.skuId, x.goodsLimitNum)));
    }
}
