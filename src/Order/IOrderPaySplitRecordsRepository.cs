/*
 * Gives generic CRUD and query access to OrderPaySplitRecords rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderPaySplitRecordsRepository : IRepository<OrderPaySplitRecords, Guid>
{
}
