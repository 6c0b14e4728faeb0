using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A payment the buyer started: the total order's number (BusinessNo) and the payment service's number for it
/// (OutTradeNumber), and how it ended.
/// </summary>
public class OrderUserPayBehaviorRecord : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string BusinessNo { get; set; }

    public string OutTradeNumber { get; set; }

    public PaymentStatus Status { get; set; }

    public DateTime LastModifyTime { get; set; }
}
