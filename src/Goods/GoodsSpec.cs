using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A goods specification; the admin goods service holds its repository.
/// </summary>
public class GoodsSpec : AggregateRoot<Guid>
{
}
