using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A salesperson's promotion code.
/// </summary>
public class MysteryCodes : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string Code { get; set; }
}
