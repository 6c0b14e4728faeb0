using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// What a buyer checks out at once, split into one order per supplier; FinishTime is MinValue until set.
/// </summary>
public class TotalOrders : FullAuditedAggregateRoot<Guid>
{
    public string TotalNo { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public OrderStatus Status { get; set; }

    public DeliveryStatus DeliveryStatus { get; set; }

    public DateTime? DeliveryTime { get; set; }

    public DateTime FinishTime { get; set; }
}
