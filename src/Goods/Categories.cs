using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A goods category; GoodsCategories links goods to it.
/// </summary>
public class Categories : AggregateRoot<Guid>
{
}
