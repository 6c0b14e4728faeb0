using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A session of a promotion. The promotion admin service holds its repository.
/// </summary>
public class MarketingSession : AggregateRoot<Guid>
{
}
