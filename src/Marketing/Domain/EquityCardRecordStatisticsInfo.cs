using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// What an inviter earned on one card record bought through their invitation.
/// </summary>
public class EquityCardRecordStatisticsInfo : FullAuditedAggregateRoot<Guid>
{
    public Guid EquityCardId { get; set; }

    public Guid InviterId { get; set; }

    public Guid RecordId { get; set; }

    public decimal Commission { get; set; }

    public decimal InvitedBonus { get; set; }

    public decimal LevelBonus { get; set; }
}
