using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// An equity card a user holds, and when it is valid.
/// </summary>
public class EquityCardRecords : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public Guid EquityCardId { get; set; }

    public DateTime ValidityStartTime { get; set; }

    public DateTime ValidityEndTime { get; set; }
}
