using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A user bound to the card distributor who invited them (the distributor by number), with the card's name.
/// </summary>
public class EquityCardDistributionUserRelationship : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public long DistributionUserId { get; set; }

    public string EquityCardName { get; set; }
}
