/*
 * Gives generic CRUD and query access to OrderAdjustPriceLog rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderAdjustPriceLogRepository : IRepository<OrderAdjustPriceLog, Guid>
{
}
