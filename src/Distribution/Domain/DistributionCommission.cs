using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// The commission a salesperson earns on an order line, on a layer of the inviter chain (1 the direct referrer, 2 the one above).
/// </summary>
public class DistributionCommission : FullAuditedAggregateRoot<Guid>
{
    public Guid OrderGoodsId { get; set; }

    public Guid? DistributionUserId { get; set; }

    public int Layer { get; set; }

    public decimal Commission { get; set; }

    public ShopCommissionStatus Status { get; set; }

    /// <summary>Whether the commission was taken off again because the order was cancelled.</summary>
    public bool DelDistributionComputingForCancel { get; set; }

    public DateTime? SettlementTime { get; set; }

    /// <summary>The days after the order's finish before the commission is settled.</summary>
    public int SettlementDays { get; set; }

    public void SetStatus(ShopCommissionStatus status)
    {
        Status = status;
    }
}
