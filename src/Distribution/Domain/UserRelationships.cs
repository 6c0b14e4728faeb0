using QuaviNia.XTime.Site;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// Who invited a user, on which layer of the inviter chain, and whether the user is a salesperson.
/// </summary>
public class UserRelationships : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public Guid InviterId { get; set; }

    public int Layer { get; set; }

    public DistributionStatus Status { get; set; }
}
