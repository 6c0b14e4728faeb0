using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A user bound to an inviter on a site: Layer 1 the one whose code they used, Layer 2 that inviter's own inviter.
/// </summary>
public class DistributionUserRelationship : FullAuditedAggregateRoot<Guid>
{
    /// <summary>The invited user.</summary>
    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public string SiteCode { get; set; }

    public int Layer { get; set; }

    public DistributionUserRelationshipStatusEmnu Status { get; set; }

    public DateTime CreateDate { get; set; }
}
