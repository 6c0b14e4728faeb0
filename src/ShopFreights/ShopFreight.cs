using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.ShopFreights;

/// <summary>
/// A freight template. The admin goods service holds its repository.
/// </summary>
public class ShopFreight : AggregateRoot<Guid>
{
}
