using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A user's distribution commission on a site; PendingAuditingWithdraw is the part asked for in withdrawals
/// that wait for review.
/// </summary>
public class UserCommissions : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public decimal PendingAuditingWithdraw { get; set; }
}
