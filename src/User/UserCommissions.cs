using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A user's distribution commission on a site; PendingSettlement is commission earned and not yet settled,
/// PendingAuditingWithdraw the part asked for in withdrawals that wait for review, TotalEarnings the commission settled
/// so far, WithdrawCash the commission withdrawn.
/// </summary>
public class UserCommissions : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public decimal PendingSettlement { get; set; }

    public decimal PendingAuditingWithdraw { get; set; }

    public decimal TotalEarnings { get; set; }

    public decimal WithdrawCash { get; set; }

    /// <summary>PendingAuditingWithdraw under the salesperson page's name.</summary>
    [NotMapped]
    public decimal WaitingWithdraw { get => PendingAuditingWithdraw; set => PendingAuditingWithdraw = value; }
}
