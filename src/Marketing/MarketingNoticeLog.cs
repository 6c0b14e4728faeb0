using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A notice sent about a promotion. The promotion admin service holds its repository.
/// </summary>
public class MarketingNoticeLog : AggregateRoot<Guid>
{
}
