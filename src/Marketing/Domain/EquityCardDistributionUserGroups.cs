using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A card distributor's membership of a team.
/// </summary>
public class EquityCardDistributionUserGroups : FullAuditedAggregateRoot<Guid>
{
    public Guid GroupId { get; set; }

    public Guid UserId { get; set; }
}
