/*
 * Holds one holder's invitation counts and commission, invite-bonus, level-bonus and income totals
 * for one card on one site. As a full-audited aggregate root it also gets ABP's creation,
 * modification and soft-delete fields, which are separate from CreateDate.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A card holder's invitations and earnings for one card.
/// </summary>
public class EquityCardUserStatisticsInfo : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public Guid EquityCardId { get; set; }

    public string UserName { get; set; }

    public string UserPhone { get; set; }

    public int TotalInvitedCount { get; set; }

    public int TotalSuccessInvitedCount { get; set; }

    public decimal TotalCommission { get; set; }

    public decimal TotalInvitedBonus { get; set; }

    public decimal TotalLevelBonus { get; set; }

    public decimal TotalIncome { get; set; }

    public DateTime CreateDate { get; set; }
}
