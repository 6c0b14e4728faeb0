/*
 * Gives generic CRUD and query access to OrderGroupon rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderGrouponRepository : IRepository<OrderGroupon, Guid>
{
}
