using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A SKU bought in an order: what it was, how many at what price (the part bought normally and the part under a
/// promotion), its state, and who earns a commission on it.
/// </summary>
public class OrderGoods : FullAuditedAggregateRoot<Guid>
{
    public Guid OrderId { get; set; }

    public string OrderNo { get; set; }

    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsCode { get; set; }

    public string GoodsName { get; set; }

    /// <summary>The goods' type (Goods.Type).</summary>
    public int Type { get; set; }

    public bool IsGift { get; set; }

    public Guid SKUId { get; set; }

    public string SKUCode { get; set; }

    public string SKUName { get; set; }

    public string SKUThumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public Guid? MarketingId { get; set; }

    public OrderGoodsType OrderGoodsType { get; set; }

    public int Count { get; set; }

    public int NormalCount { get; set; }

    public int MarketingCount { get; set; }

    /// <summary>The list unit price.</summary>
    public decimal Price { get; set; }

    public decimal CostPrice { get; set; }

    /// <summary>The equity card priced with, as JSON, and its unit price.</summary>
    public string EquityCard { get; set; }

    public decimal EquityCardPrice { get; set; }

    /// <summary>The list price of the line before promotions.</summary>
    public decimal TotalMoney { get; set; }

    /// <summary>
    /// What was paid for the line.
    /// </summary>
    public decimal ActualPrice { get; set; }

    public decimal NormalAmount { get; set; }

    public decimal MarketingAmount { get; set; }

    public decimal PromotionMoney { get; set; }

    public decimal PointsDeductionMoney { get; set; }

    public int UsedPoints { get; set; }

    public OrderStatus OrderStatus { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public bool IsDistribution { get; set; }

    public Guid? FirstDistributionUserId { get; set; }

    public Guid? SecondDistributionUserId { get; set; }

    public int TierDistribution { get; set; }

    public int SecondTierDistribution { get; set; }

    public Guid GroupSolitaireId { get; set; }

    /// <summary>The commission the line can pay back.</summary>
    public decimal ReturnableMoney { get; set; }

    /// <summary>The review code's name of CreationTime.</summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public DateTime CreateTime => CreationTime;

    public Guid SupplierId { get; set; }

    public decimal CouponPrice { get; set; }

    /// <summary>The line's share of the order before the admin changed the order's price.</summary>
    public decimal AdjustBeforeMoney { get; set; }

    /// <summary>The promotion part of the line before the admin changed the order's price.</summary>
    public decimal MarketingBeforeAmount { get; set; }

    /// <summary>Whether the stock of a failed group buy went back.</summary>
    public MarketingFailRestockStatus RestockStatus { get; set; }

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int OrderGoodsSkuCount { get => Count; set => Count = value; }

    /// <summary>Stock left, shown on the admin's order detail.</summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int StockQuantity { get; set; }

    /// <summary>SKUId under the salesperson page's name (computed column).</summary>
    public Guid GoodsSKUId { get; set; }

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int Quantity { get => Count; set => Count = value; }

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string SpecificationValues { get => Specifications; set => Specifications = value; }

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public decimal RetailPrice { get => Price; set => Price = value; }
}
