using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// A main order the mall made for a purchase trade, as its status callback reported it.
/// </summary>
public class LinkedMallMainOrder : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string DistributionTradeId { get; set; }

    public string MainDistributionOrderId { get; set; }

    public LinkedMallOrderStatus OrderStatus { get; set; }

    public LogisticsStatus LogisticsStatus { get; set; }

    /// <summary>In cents.</summary>
    public long? OrderAmount { get; set; }

    public string CreateDate { get; set; }

    public Guid TotalOrderId { get; set; }

    public string TotalNo { get; set; }

    public Guid OrderId { get; set; }

    public string No { get; set; }
}
