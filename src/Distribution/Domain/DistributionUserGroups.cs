using QuaviNia.XTime.Shop.User.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A salesperson: a user of a site, the team they are in, who invited them and the shares of a sale.
/// </summary>
public class DistributionUserGroups : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    /// <summary>The team; empty for none.</summary>
    public Guid GroupId { get; set; }

    public DistributionUserStatus Status { get; set; }

    public DistributionUserReviewStatus ReviewStatus { get; set; }

    public decimal CustomerRatio { get; set; }

    public decimal PlatformRatio { get; set; }

    public decimal SalesmanRatio { get; set; }

    public Guid? InviterId { get; set; }

    /// <summary>The first inviter of the chain.</summary>
    public Guid? RootInviterId { get; set; }

    public void SetStatus(DistributionUserStatus status)
    {
        Status = status;
    }

    public void SetReviewStatus(DistributionUserReviewStatus reviewStatus)
    {
        ReviewStatus = reviewStatus;
    }
}
