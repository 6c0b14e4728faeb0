using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A parcel an order was shipped in: the courier and its tracking number.
/// </summary>
public class OrderLogistics : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid OrderId { get; set; }

    public string No { get; set; }

    public Guid LogisticsId { get; set; }

    public string LogisticsName { get; set; }

    public string LogisticsCode { get; set; }

    public string LogisticsNo { get; set; }

    /// <summary>The last tracking the courier gave, as JSON.</summary>
    public string LogisticsInfo { get; set; }

    public OrderLogisticsStatus Status { get; set; }
}
