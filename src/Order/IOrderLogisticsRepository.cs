/*
 * Gives generic CRUD and query access to OrderLogistics rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderLogisticsRepository : IRepository<OrderLogistics, Guid>
{
}
