using System.ComponentModel.DataAnnotations.Schema;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A SKU a promotion lists, with its promotion price, discount and stock.
/// </summary>
public class MarketingActivityGoods : FullAuditedAggregateRoot<Guid>
{
    public Guid MarketingId { get; set; }

    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public ShopMarketingGoodType GoodType { get; set; }

    /// <summary>
    /// 1 is a goods that takes part.
    /// </summary>
    public int Type { get; set; }

    public decimal Discount { get; set; }

    public decimal PresentPrice { get; set; }

    public int DiscountType { get; set; }

    public int Stock { get; set; }

    public bool IsDefault { get; set; }

    public int DiscountLevel { get; set; }

    /// <summary>
    /// The older model's switch (MarketingStatus).
    /// </summary>
    public int Status { get; set; }

    /// <summary>
    /// The older name of SkuId.
    /// </summary>
    [NotMapped]
    public Guid GoodsSkuId { get => SkuId; set => SkuId = value; }
}
