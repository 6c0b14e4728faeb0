using System.ComponentModel.DataAnnotations.Schema;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A SKU a promotion lists, with its promotion price, discount and stock.
/// </summary>
public class MarketingActivityGoods : FullAuditedAggregateRoot<Guid>
{
    public MarketingActivityGoods()
    {
    }

    public MarketingActivityGoods(Guid marketingId, Guid goodsId, ShopMarketingGoodType goodType, Guid skuId, int goodsLimit)
    {
        MarketingId = marketingId;
        GoodsId = goodsId;
        GoodType = goodType;
        SkuId = skuId;
        GoodsLimit = goodsLimit;
    }

    public Guid MarketingId { get; set; }

    /// <summary>
    /// The promotion's site, channel and session, as the older admin writes them.
    /// </summary>
    public Guid SiteId { get; set; }

    public string SiteCode { get; set; }

    public Guid ChannelId { get; set; }

    public string ChannelCode { get; set; }

    public Guid? MarketingSessionId { get; set; }

    /// <summary>
    /// The amount taken off, the goods' page and its place in the promotion's list.
    /// </summary>
    public decimal ReduceMoney { get; set; }

    public string HtmlUrl { get; set; }

    public int Sort { get; set; }

    public Marketing Marketing { get; set; }

    /// <summary>
    /// How many one shopper may buy in the promotion.
    /// </summary>
    public int GoodsLimit { get; set; }

    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public ShopMarketingGoodType GoodType { get; set; }

    /// <summary>
    /// The type of the promotion the row belongs to.
    /// </summary>
    public ShopMarketingType Type { get; set; }

    public decimal Discount { get; set; }

    public decimal PresentPrice { get; set; }

    public int DiscountType { get; set; }

    public int Stock { get; set; }

    public bool IsDefault { get; set; }

    public int DiscountLevel { get; set; }

    /// <summary>
    /// The older model's switch (MarketingStatus).
    /// </summary>
    public Status Status { get; set; }

    /// <summary>
    /// The older name of SkuId.
    /// </summary>
    [NotMapped]
    public Guid GoodsSkuId { get => SkuId; set => SkuId = value; }
}
