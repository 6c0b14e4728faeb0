/*
 * Gives generic CRUD and query access to TotalOrderInvoices rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface ITotalOrderInvoicesRepository : IRepository<TotalOrderInvoices, Guid>
{
}
