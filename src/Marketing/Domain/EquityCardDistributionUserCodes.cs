using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A card holder's invite code.
/// </summary>
public class EquityCardDistributionUserCodes : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string Code { get; set; }

    public Status Status { get; set; }
}
