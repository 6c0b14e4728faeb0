/*
 * Gives generic CRUD and query access to OrderUserPayBehaviorRecord rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderUserPayBehaviorRecordRepository : IRepository<OrderUserPayBehaviorRecord, Guid>
{
}
