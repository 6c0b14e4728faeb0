using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// A goods taken from the mall's catalogue. The LinkedMall admin service holds its repository.
/// </summary>
public class LinkedMallGoods : FullAuditedAggregateRoot<Guid>
{
}
