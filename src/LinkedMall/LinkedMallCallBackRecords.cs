using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// A callback from the mall as it came, kept before its signature is checked.
/// </summary>
public class LinkedMallCallBackRecords : FullAuditedAggregateRoot<Guid>
{
    public string RequestId { get; set; }

    public string DistributorId { get; set; }

    public string DistributionMallId { get; set; }

    public string LmItemId { get; set; }

    public long ItemId { get; set; }

    public string DistributionTradeId { get; set; }

    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public CallBackType Type { get; set; }

    public string Content { get; set; }
}
