using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A payment the payment service reported for a total order; the amount is in cents.
/// </summary>
public class OrderPayments : FullAuditedAggregateRoot<Guid>
{
    public Guid TotalOrderId { get; set; }

    public string TradeNo { get; set; }

    public int Amount { get; set; }

    public PaymentStatus Status { get; set; }

    public DateTime PayTime { get; set; }

    /// <summary>TotalOrderId under the after-sales' name (computed column).</summary>
    public Guid OrderId { get; set; }

    public string PrepayId { get; set; }

    public string CodeUrl { get; set; }
}
