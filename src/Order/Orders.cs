using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An order: its number, the buyer (CreatorId), and whether and when it was paid.
/// </summary>
public class Orders : FullAuditedAggregateRoot<Guid>
{
    public string No { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public DateTime? PayDate { get; set; }
}
