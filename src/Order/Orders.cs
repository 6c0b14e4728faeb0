using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An order of a total order (one per supplier): its number, the buyer (CreatorId), its state, and whether and
/// when it was paid and delivered.
/// </summary>
public class Orders : FullAuditedAggregateRoot<Guid>
{
    public string No { get; set; }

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
}
