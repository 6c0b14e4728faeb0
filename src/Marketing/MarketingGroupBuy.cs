using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A group buy opened under a group-buy promotion.
/// </summary>
public class MarketingGroupBuy : FullAuditedAggregateRoot<Guid>
{
}
