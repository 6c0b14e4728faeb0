using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// How a payment was split between accounts at BaoFu; the after-sales service holds its repository.
/// </summary>
public class OrderPaySplitRecords : FullAuditedAggregateRoot<Guid>
{
}
