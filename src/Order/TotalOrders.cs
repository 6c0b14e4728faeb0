using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// What a buyer (CreatorId) checks out at once, split into one order per supplier: the money, the state, and
/// when it closes unpaid, was paid, signed for and finished (MinValue until set).
/// </summary>
public class TotalOrders : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string TotalNo { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public OrderStatus Status { get; set; }

    public DeliveryStatus DeliveryStatus { get; set; }

    public DateTime? DeliveryTime { get; set; }

    public DateTime FinishTime { get; set; }

    public OrderCategory Category { get; set; }

    public OrderType Type { get; set; }

    public DeliveryType DeliveryType { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    /// <summary>The goods' amount before promotions and coupons.</summary>
    public decimal TotalAmount { get; set; }

    public decimal TotalPayMoney { get; set; }

    public int UsedPoints { get; set; }

    public DateTime CloseTime { get; set; }

    public DateTime? PayDate { get; set; }

    public DateTime SignTime { get; set; }

    /// <summary>TotalNo under the admin list's name (computed column).</summary>
    public string No { get; set; }

    public decimal AdjustMoney { get; set; }
}
