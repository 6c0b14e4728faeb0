using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Supplier;

/// <summary>
/// Who supplies a goods.
/// </summary>
public class Supplier : FullAuditedAggregateRoot<Guid>
{
}
