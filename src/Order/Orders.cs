using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An order of a total order (one per supplier): its number, the buyer (CreatorId), its state, and whether and
/// when it was paid and delivered.
/// </summary>
public class Orders : FullAuditedAggregateRoot<Guid>
{
    public Orders()
    {
    }

    public Orders(Guid id) : base(id)
    {
    }

    public string No { get; set; }

    /// <summary>No under the salesperson page's name.</summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string OrderNo { get => No; set => No = value; }

    /// <summary>Whether the order may still be refunded; the commission settlement then waits for no after-sale case.</summary>
    public bool IsEnableRefund { get; set; }

    public Guid TotalOrderId { get; set; }

    public OrderCategory Category { get; set; }

    public OrderStatus Status { get; set; }

    public DeliveryStatus DeliveryStatus { get; set; }

    public DateTime? DeliveryTime { get; set; }

    public OrderSource OrderSource { get; set; }

    /// <summary>How it is delivered.</summary>
    public DeliveryType Type { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid SupplierId { get; set; }

    public decimal TotalPayMoney { get; set; }

    public int UsedPoints { get; set; }

    /// <summary>The buyer's note.</summary>
    public string Message { get; set; }

    public string Remark { get; set; }

    public DateTime SignTime { get; set; }

    public DateTime FinishTime { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public DateTime? PayDate { get; set; }

    /// <summary>The buyer: the order's creator, a column computed from CreatorId.</summary>
    public Guid UserId { get; set; }

    /// <summary>ChannelCode under the admin list's name (computed column).</summary>
    public string Channel { get; set; }

    /// <summary>PayDate under the admin list's name (computed column).</summary>
    public DateTime? PayTime { get; set; }

    /// <summary>Type under the admin's name (computed column).</summary>
    public DeliveryType DeliveryType { get; set; }

    /// <summary>UsedPoints under the admin's name (computed column).</summary>
    public int Points { get; set; }

    public OrderType OrderType { get; set; }

    public int PayType { get; set; }

    public Guid? ParentId { get; set; }

    public decimal TotalMoney { get; set; }

    /// <summary>What the order cost before the admin changed its price.</summary>
    public decimal AdjustBeforeMoney { get; set; }

    public decimal AdjustMoney { get; set; }

    public decimal CouponPrice { get; set; }

    public string CouponIds { get; set; }

    public Guid? UserCouponId { get; set; }

    public decimal Freight { get; set; }

    public decimal PointDeductionMoney { get; set; }

    public int OrderGoodsSkuCount { get; set; }

    public decimal RefundMoney { get; set; }

    public int RefundPoints { get; set; }

    public decimal RefundCouponPrice { get; set; }

    public decimal RefundFreight { get; set; }

    public DateTime? ExpireTime { get; set; }

    public Guid? DeliveryAdsId { get; set; }

    public int DeliveryMinute { get; set; }

    public string DeliveryRemark { get; set; }

    public string DeliveryUser { get; set; }

    public string DeliveryCode { get; set; }

    public Guid? DeliveryExpressId { get; set; }

    public string DeliveryExpressNo { get; set; }

    public string DeliveryExpressCode { get; set; }

    public DateTime? ExtractTime { get; set; }

    public DateTime? ReorderTime { get; set; }

    public string ExtractPointCode { get; set; }

    public int ExtractPointType { get; set; }

    public Guid? ExtractStoreId { get; set; }

    public string UserMobile { get; set; }

    public string UserAddressDetail { get; set; }

    public string UpdateUser { get; set; }

    public decimal UserBonus { get; set; }

    public decimal UserProfit { get; set; }

    public decimal TotalProfit { get; set; }

    public decimal TotalBonus { get; set; }

    public decimal MarketBonus { get; set; }
}
