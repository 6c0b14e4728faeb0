/*
 * Gives generic CRUD and query access to AfterSalesOrders rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IAfterSalesOrdersRepository : IRepository<AfterSalesOrders, Guid>
{
}
