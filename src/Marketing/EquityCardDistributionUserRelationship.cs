using Volo.Abp.Domain.Entities.Auditing;
using QuaviNia.XTime.Shop.Distribution;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A user bound to the card distributor who invited them (the distributor by number), with the card's name; on a
/// site, Layer 1 to the inviter whose code was used, Layer 2 to that inviter's own inviter.
/// </summary>
public class EquityCardDistributionUserRelationship : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public long DistributionUserId { get; set; }

    public string EquityCardName { get; set; }

    public string SiteCode { get; set; }

    public string UserName { get; set; }

    public string UserPhone { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public int Layer { get; set; }

    public DistributionUserRelationshipStatusEmnu Status { get; set; }

    /// <summary>Whether the invited user has bought a card.</summary>
    public bool IsBuyCard { get; set; }

    public DateTime CreateDate { get; set; }
}
