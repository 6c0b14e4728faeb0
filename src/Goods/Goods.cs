using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A product of a site's channel; it is sold through its SKUs.
/// </summary>
public class Goods : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Goods()
    {
    }

    public Goods(Guid id) : base(id)
    {
    }

    public Guid? TenantId { get; set; }

    public Guid SiteId { get; set; }

    public string SiteCode { get; set; }

    public Guid ChannelId { get; set; }

    public string ChannelCode { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ShareSynopsis { get; set; }

    public string Introduction { get; set; }

    public int Type { get; set; }

    /// <summary>
    /// The pictures, comma-separated.
    /// </summary>
    public string Thumb { get; set; }

    public string VideoUrl { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal CostPrice { get; set; }

    public int Stock { get; set; }

    /// <summary>How many have been ordered.</summary>
    public int SaleOut { get; set; }

    /// <summary>The most one buyer may have in shop orders that are not closed; none or 0 is no cap.</summary>
    public int? ValidVolume { get; set; }

    public int MinBuy { get; set; }

    /// <summary>
    /// The most one order takes; 0 is no limit.
    /// </summary>
    public int MaxBuy { get; set; }

    public DateTime? PublishDate { get; set; }

    public ReduceStockType ReduceStockType { get; set; }

    public bool IsDistribution { get; set; }

    public bool IsAllowExchangeGoods { get; set; }

    public bool IsAllowReturn { get; set; }

    public bool IsAutoRefund { get; set; }

    /// <summary>
    /// 1 is on sale (GoodsStatus).
    /// </summary>
    public int Status { get; set; }

    public GoodsOpeningTimeType OpeningTimeType { get; set; }

    public DateTime OpeningTime { get; set; }

    public bool IsGift { get; set; }

    public string PurchaseButton { get; set; }

    public bool IsRecommend { get; set; }

    /// <summary>
    /// The member-card prices, a JSON array of EquityCardPriceDto.
    /// </summary>
    public string EquityCardPrice { get; set; }

    public Guid SupplierId { get; set; }

    public long ItemId { get; set; }

    /// <summary>
    /// The LinkedMall item this goods sells, if any; one goods per item.
    /// </summary>
    public string LMItemId { get; set; }

    public int Sort { get; set; }

    public int SalesVolume { get; set; }

    public int VirtualSalesVolume { get; set; }

    public bool IsNew { get; set; }

    public bool IsShow { get; set; }

    public bool IsSoldOut { get; set; }

    public bool IsTop { get; set; }

    /// <summary>
    /// More settings as a JSON object, e.g. the promotion purchase limit (GoodsConsts.CommonGoods.SecKillGoodsLimit).
    /// </summary>
    public string AdditionalInfo { get; set; }

    /// <summary>
    /// The older model's shop and deletion state.
    /// </summary>
    public Guid ShopId { get; set; }

    public QuaviNia.XTime.Enum.DataStatus DataStatus { get; set; }

    public bool IsOutOfStock { get; set; }
}
