/*
 * Gives generic CRUD and query access to AfterSalesOrderRefund rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IAfterSalesOrderRefundRepository : IRepository<AfterSalesOrderRefund, Guid>
{
}
