/*
 * Gives generic CRUD and query access to OrderGoods rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderGoodsRepository : IRepository<OrderGoods, Guid>
{
}
