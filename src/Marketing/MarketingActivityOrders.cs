using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// An order placed under a promotion, with what was paid.
/// </summary>
public class MarketingActivityOrders : FullAuditedAggregateRoot<Guid>
{
    public Guid MarketingId { get; set; }

    public Guid TotalOrderId { get; set; }

    public decimal TotalPayMoney { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public OrderStatus Status { get; set; }
}
