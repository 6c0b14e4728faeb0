/*
 * Entity tying an invite Code to a UserId, with a Status and FullAuditedAggregateRoot's creation,
 * modification and deletion audit fields.
 */
using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A user's invite code.
/// </summary>
public class DistributionUserCodes : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string Code { get; set; }

    public Status Status { get; set; }
}
