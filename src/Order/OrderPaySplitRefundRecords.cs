using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// What a split refund took back from each account; the after-sales service holds its repository.
/// </summary>
public class OrderPaySplitRefundRecords : FullAuditedAggregateRoot<Guid>
{
}
