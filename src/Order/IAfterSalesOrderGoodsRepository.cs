/*
 * Gives generic CRUD and query access to AfterSalesOrderGoods rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IAfterSalesOrderGoodsRepository : IRepository<AfterSalesOrderGoods, Guid>
{
}
