/*
 * Gives generic CRUD and query access to OrderInvoices rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderInvoicesRepository : IRepository<OrderInvoices, Guid>
{
}
