using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// An activity landing page.
/// </summary>
public class ActivityPage : FullAuditedAggregateRoot<Guid>
{
}
