using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Counts of a promotion. The promotion admin service holds its repository.
/// </summary>
public class MarketingStatistic : AggregateRoot<Guid>
{
}
