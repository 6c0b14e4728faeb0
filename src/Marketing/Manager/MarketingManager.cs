/*
 * Creates and edits promotions in memory and rewrites a promotion's goods rows in storage. There
 * are two create and update pairs. One resolves the site and channel from their codes and fills
 * the session, coupon, member level and config fields. The other ties the promotion to an app, a
 * list of site ids and a status. Both pairs give the promotion a generated id at once.
 * UpdateMarketingGoodsSkuAsync, unlike the rest, deletes and inserts through its repository
 * directly.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Guids;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes and changes promotions; the caller saves them through IMarketingRepository. A promotion's goods rows
/// are replaced here directly.
/// </summary>
public class MarketingManager : DomainService
{
    /// <summary>
    /// Only UpdateMarketingGoodsSkuAsync uses this repository; every other method leaves
    /// persistence to the caller.
    /// </summary>
    private readonly IMarketingActivityGoodsRepository _marketingActivityGoodsRepository;
    /// <summary>
    /// Supplies the id when a promotion is built, so the promotion has an id before its first save.
    /// </summary>
    private readonly IGuidGenerator _guidGenerator;
    private readonly ISitesRepository _sitesRepository;
    private readonly IChannelsRepository _channelsRepository;

    public MarketingManager(IMarketingActivityGoodsRepository marketingActivityGoodsRepository, IGuidGenerator guidGenerator, ISitesRepository sitesRepository,
        IChannelsRepository channelsRepository)
    {
        _marketingActivityGoodsRepository = marketingActivityGoodsRepository;
        _guidGenerator = guidGenerator;
        _sitesRepository = sitesRepository;
        _channelsRepository = channelsRepository;
    }

    /// <summary>
    /// A new promotion of the site and channel (the older admin's form), with its id; config is the form's config JSON,
    /// jsonConfig the one its type gives, kept when the form sends none.
    /// </summary>
    public async Task<Marketing> CreateAsync(string siteCode, string channelCode, Guid? marketingSessionId, string title, string imgUrl, string tag, int orderExpire,
        ShopMarketingType type, string introduce, string levelIds, DateTime startTime, DateTime endTime, bool useCoupon, bool useReduction, bool useRedeemPoints,
        ShopMarketingGoodsJoinType goodsJoinType, string jsonConfig, string config, bool isRecommend)
    {
        // GetAsync on an ABP repository throws when no row matches. An unknown site code therefore
        // ends the call with an exception rather than returning a half-filled promotion, and so
        // does a channel code that is not under that site.
        var site = await _sitesRepository.GetAsync(x => x.Code == siteCode);
        // The channel is matched by code within the site just found, so the same channel code
        // under another site is never picked.
        var channel = await _channelsRepository.GetAsync(x => x.Code == channelCode && x.SiteId == site.Id);
        // Site, channel and Type are set only at creation; the UpdateAsync below never changes
        // them.
        var marketing = new Marketing(_guidGenerator.Create()) { SiteId = site.Id, SiteCode = siteCode, ChannelId = channel.Id, ChannelCode = channelCode, Type = type };
        await UpdateAsync(marketing, marketingSessionId, title, imgUrl, tag, orderExpire, introduce, levelIds, startTime, endTime, useCoupon, useReduction, useRedeemPoints,
            goodsJoinType, jsonConfig, config, isRecommend);
        return marketing;
    }

    public Task UpdateAsync(Marketing marketing, Guid? marketingSessionId, string title, string imgUrl, string tag, int orderExpire, string introduce, string levelIds,
        DateTime startTime, DateTime endTime, bool useCoupon, bool useReduction, bool useRedeemPoints, ShopMarketingGoodsJoinType goodsJoinType, string jsonConfig,
        string config, bool isRecommend)
    {
        marketing.MarketingSessionId = marketingSessionId;
        marketing.Title = title;
        marketing.ImgUrl = imgUrl;
        marketing.Tag = tag;
        marketing.OrderExpire = orderExpire;
        marketing.Introduce = introduce;
        marketing.LevelIds = levelIds;
        marketing.StartTime = startTime;
        marketing.EndTime = endTime;
        marketing.UseCoupon = useCoupon;
        marketing.UseReduction = useReduction;
        marketing.UseRedeemPoints = useRedeemPoints;
        marketing.GoodsJoinType = goodsJoinType;
        // An empty or null form config falls back to jsonConfig. For example, config "" with
        // jsonConfig "{}" stores "{}", while any non-empty config wins.
        marketing.Config = string.IsNullOrEmpty(config) ? jsonConfig : config;
        marketing.IsRecommend = isRecommend;
        return Task.CompletedTask;
    }

    /// <summary>
    /// A new promotion of the app, with its id, so that goods rows can name it before it is saved.
    /// </summary>
    public async Task<Marketing> CreateAsync(Guid appId, string title, DateTime startTime, DateTime endTime, ShopMarketingType type, int discountType,
        ShopMarketingGoodsJoinType goodsJoinType, bool showOriginGoodsPrice, List<string> siteIds, bool showOrderPromotionTip, Status status, string config)
    {
        // No site or channel fields are set on this path; the promotion belongs to the app, and
        // its sites go into SiteIds.
        var marketing = new Marketing(_guidGenerator.Create()) { AppId = appId, Type = type };
        await UpdateAsync(marketing, title, startTime, endTime, discountType, goodsJoinType, showOriginGoodsPrice, siteIds, showOrderPromotionTip, status, config);
        return marketing;
    }

    /// <summary>
    /// Writes only the app-form fields; the session, coupon and level fields set by the other
    /// UpdateAsync stay as they were.
    /// </summary>
    public Task UpdateAsync(Marketing marketing, string title, DateTime startTime, DateTime endTime, int discountType, ShopMarketingGoodsJoinType goodsJoinType,
        bool showOriginGoodsPrice, List<string> siteIds, bool showOrderPromotionTip, Status status, string config)
    {
        marketing.Title = title;
        marketing.StartTime = startTime;
        marketing.EndTime = endTime;
        marketing.DiscountType = discountType;
        marketing.GoodsJoinType = goodsJoinType;
        marketing.ShowOriginGoodsPrice = showOriginGoodsPrice;
        // A null site list becomes an empty list, so SiteIds is never null after this call.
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
    /// Replaces the promotion's goods rows by the goods or SKUs given (none: no rows), rows of the promotion's type.
    /// </summary>
    public async Task UpdateMarketingGoodsSkuAsync(Guid marketingId, ShopMarketingType type, List<(ShopMarketingGoodType goodType, Guid putGoodId, Guid skuId, int goodsLimitNum)> goods)
    {
        // Every existing row of the promotion is deleted first, whatever its type, so the goods
        // list sent is the complete new set and is not merged with the old one.
        await _marketingActivityGoodsRepository.DeleteAsync(x => x.MarketingId == marketingId);
        // A null or empty list inserts nothing and leaves the promotion with no goods rows. Each
        // tuple becomes one row, so a good or SKU sent twice gives two rows.
        await _marketingActivityGoodsRepository.InsertManyAsync((goods ?? new()).Select(x => new MarketingActivityGoods(marketingId, x.putGoodId, x.goodType, x.skuId, x.goodsLimitNum) { Type = type }));
    }
}
