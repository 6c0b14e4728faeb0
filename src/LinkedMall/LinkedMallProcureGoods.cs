using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// The mall purchase trade made for a paid total order: which order it buys for, and its state at the mall.
/// </summary>
public class LinkedMallProcureGoods : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string DistributionTradeId { get; set; }

    public DistributionTradeStatus DistributionTradeStatus { get; set; }

    public string FailReason { get; set; }

    public Guid TotalOrderId { get; set; }

    public string TotalNo { get; set; }

    public Guid OrderId { get; set; }

    public string No { get; set; }
}
