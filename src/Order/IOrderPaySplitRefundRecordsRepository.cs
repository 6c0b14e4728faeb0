/*
 * Gives generic CRUD and query access to OrderPaySplitRefundRecords rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderPaySplitRefundRecordsRepository : IRepository<OrderPaySplitRefundRecords, Guid>
{
}
