/*
 * Gives generic CRUD and query access to TotalOrders rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface ITotalOrdersRepository : IRepository<TotalOrders, Guid>
{
}
