/*
 * Gives generic CRUD and query access to Orders rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrdersRepository : IRepository<Orders, Guid>
{
}
