using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An item of an order. The admin goods service holds its repository.
/// </summary>
public class OrdersItem : AggregateRoot<Guid>
{
}
