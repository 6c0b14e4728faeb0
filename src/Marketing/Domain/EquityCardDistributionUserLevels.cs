using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// The card distributor level a user has reached on a site.
/// </summary>
public class EquityCardDistributionUserLevels : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public Guid DistributionLevelId { get; set; }
}
