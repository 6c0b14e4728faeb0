using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A user's distribution commission on a site; PendingSettlement is commission earned and not yet settled,
/// PendingAuditingWithdraw the part asked for in withdrawals that wait for review.
/// </summary>
public class UserCommissions : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public decimal PendingSettlement { get; set; }

    public decimal PendingAuditingWithdraw { get; set; }
}
