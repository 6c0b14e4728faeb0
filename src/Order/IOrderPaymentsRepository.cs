/*
 * Gives generic CRUD and query access to OrderPayments rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderPaymentsRepository : IRepository<OrderPayments, Guid>
{
}
