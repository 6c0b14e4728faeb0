/*
 * Builds and edits Goods in memory. CreateAsync resolves the site by code, then the channel by
 * code within that site. It stamps the new goods with both ids and codes, a generated Code, the
 * initial stock and the mall item ids. It then hands the goods to UpdateAsync, so creating and
 * editing share one field mapping. The two smaller methods overwrite narrow sets of fields. Apart
 * from the two lookups in CreateAsync, no repository is touched, and the Task-returning setters
 * finish synchronously.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Site.Site;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Goods.Manager;

/// <summary>
/// Makes and changes goods; the caller saves them through IGoodsRepository. The callers pass fixed values in
/// the slots named unknownN, whose meaning the code does not show; they are not kept.
/// </summary>
public class GoodsManager : DomainService
{
    /// <summary>
    /// Used only by CreateAsync, to turn a site code into a site; the update methods need no
    /// lookups.
    /// </summary>
    private readonly ISitesRepository _sitesRepository;
    /// <summary>
    /// Used only by CreateAsync, to find the channel inside the resolved site.
    /// </summary>
    private readonly IChannelsRepository _channelsRepository;

    public GoodsManager(ISitesRepository sitesRepository, IChannelsRepository channelsRepository)
    {
        _sitesRepository = sitesRepository;
        _channelsRepository = channelsRepository;
    }

    /// <summary>
    /// A new goods of the site's channel, given by their codes, with a fresh Code; an unknown site or channel
    /// throws.
    /// </summary>
    public async Task<Goods> CreateAsync(string channelCode, string siteCode, Guid id, string name, string synopsis, string shareSynopsis,
        string introduction, int type, string thumb, string videoUrl, decimal price, decimal marketPrice, decimal costPrice, int stock,
        int unknown15, ReduceStockType reduceStockType, int unknown17, int unknown18, int unknown19, int minBuy,
        int unknown21, int unknown22, int unknown23, int unknown24, int unknown25, int unknown26, int unknown27,
        bool isDistribution, bool unknown29, int unknown30, bool unknown31, string unknown32, string unknown33,
        bool isAllowExchangeGoods, bool isAllowReturn, bool isAutoRefund, DateTime unknown37, Guid unknown38, int unknown39,
        int status, GoodsOpeningTimeType openingTimeType, DateTime openingTime, bool isGift, string purchaseButton, bool isRecommend,
        string equityCardPrice, Guid supplierId, long itemId, string lmItemId)
    {
        // Matches the site on Code alone. A missing site throws BusinessException, with the code
        // in its message, before any goods object exists.
        var site = await _sitesRepository.FindAsync(x => x.Code == siteCode) ?? throw new BusinessException(message: $"No site {siteCode}.");
        // The channel must have the given code and belong to the site just found, so the site
        // lookup has to come first. A channel code that exists only under another site still
        // throws.
        var channel = await _channelsRepository.FindAsync(x => x.Code == channelCode && x.SiteId == site.Id) ?? throw new BusinessException(message: $"No channel {channelCode} in site {siteCode}.");
        // The id is both the entity key and the source of Code. For an id beginning 3f2a9c1e,
        // NewCode yields the local day as yyyyMMdd followed by 3F2A9C1E, 16 characters in all.
        // Stock, ItemId and LMItemId are set only here, because UpdateAsync has no parameters for
        // them.
        var goods = new Goods(id)
        {
            SiteId = site.Id,
            SiteCode = site.Code,
            ChannelId = channel.Id,
            ChannelCode = channel.Code,
            Code = NewCode(id),
            Stock = stock,
            ItemId = itemId,
            LMItemId = lmItemId
        };
        // Filling the remaining fields through UpdateAsync keeps create and edit in step: a field
        // added there is set on new goods too.
        await UpdateAsync(goods, name, synopsis, shareSynopsis, introduction, type, thumb, videoUrl, price, marketPrice, costPrice, unknown15, reduceStockType,
            unknown17, unknown18, unknown19, minBuy, unknown21, unknown22, unknown23, unknown24, unknown25, unknown26, unknown27, isDistribution,
            unknown29, unknown30, unknown31, unknown32, unknown33, isAllowExchangeGoods, isAllowReturn, isAutoRefund, unknown37, unknown38, unknown39,
            status, openingTimeType, openingTime, isGift, purchaseButton, isRecommend, equityCardPrice, supplierId);
        // The goods is returned without having been added to any repository.
        return goods;
    }

    /// <summary>
    /// Sets the goods' fields; its site, channel, code, stock and mall links stay.
    /// </summary>
    public Task UpdateAsync(Goods goods, string name, string synopsis, string shareSynopsis, string introduction, int type, string thumb,
        string videoUrl, decimal price, decimal marketPrice, decimal costPrice, int unknown15, ReduceStockType reduceStockType,
        int unknown17, int unknown18, int unknown19, int minBuy, int unknown21, int unknown22, int unknown23, int unknown24, int unknown25,
        int unknown26, int unknown27, bool isDistribution, bool unknown29, int unknown30, bool unknown31, string unknown32, string unknown33,
        bool isAllowExchangeGoods, bool isAllowReturn, bool isAutoRefund, DateTime unknown37, Guid unknown38, int unknown39,
        int status, GoodsOpeningTimeType openingTimeType, DateTime openingTime, bool isGift, string purchaseButton, bool isRecommend,
        string equityCardPrice, Guid supplierId)
    {
        // Every field listed below is overwritten, even with null strings or zero prices. There is
        // no partial update, so callers must pass the current values of fields they mean to keep.
        goods.Name = name;
        goods.Synopsis = synopsis;
        goods.ShareSynopsis = shareSynopsis;
        goods.Introduction = introduction;
        goods.Type = type;
        goods.Thumb = thumb;
        goods.VideoUrl = videoUrl;
        goods.Price = price;
        goods.MarketPrice = marketPrice;
        goods.CostPrice = costPrice;
        goods.ReduceStockType = reduceStockType;
        goods.MinBuy = minBuy;
        goods.IsDistribution = isDistribution;
        goods.IsAllowExchangeGoods = isAllowExchangeGoods;
        goods.IsAllowReturn = isAllowReturn;
        goods.IsAutoRefund = isAutoRefund;
        goods.Status = status;
        goods.OpeningTimeType = openingTimeType;
        goods.OpeningTime = openingTime;
        goods.IsGift = isGift;
        goods.PurchaseButton = purchaseButton;
        goods.IsRecommend = isRecommend;
        goods.EquityCardPrice = equityCardPrice;
        goods.SupplierId = supplierId;
        // All the work is assignment, so an already completed task is returned.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes only IsRecommend, so the flag can be toggled without resending the full argument
    /// list that UpdateAsync requires.
    /// </summary>
    public Task UpdateIsRecommendAsync(Goods goods, bool isRecommend)
    {
        goods.IsRecommend = isRecommend;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Overwrites only Name and Thumb, storing whatever values are passed, null included.
    /// </summary>
    public Task UpdateNameThumbAsync(Goods goods, string name, string thumb)
    {
        goods.Name = name;
        goods.Thumb = thumb;
        return Task.CompletedTask;
    }

    /// <summary>
    /// A goods or SKU code: the day and the first eight hex digits of its id.
    /// </summary>
    internal static string NewCode(Guid id) => $"{DateTime.Now:yyyyMMdd}{id.ToString("N")[..8].ToUpperInvariant()}";
}
