using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A group buy of a SKU that a shopper (GroupUser) opened under a group-buy promotion; it completes with
/// GroupNumber paid members.
/// </summary>
public class MarketingGroupBuy : FullAuditedAggregateRoot<Guid>
{
    public Guid MarketingId { get; set; }

    public Guid SkuId { get; set; }

    public Guid GoodsId { get; set; }

    /// <summary>The total order of the one who opened it.</summary>
    public Guid TotalOrderId { get; set; }

    /// <summary>Hours to gather the members once the opener has paid.</summary>
    public int GroupTimeLimit { get; set; }

    public DateTime EndTime { get; set; }

    public Guid GroupUser { get; set; }

    public int GroupNumber { get; set; }

    public ShopMarketingGroupBuyStatus Status { get; set; }

    public DateTime CreateTime { get; set; }
}
