/*
 * Gives generic CRUD and query access to OrderAddresses rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderAddressesRepository : IRepository<OrderAddresses, Guid>
{
}
