/*
 * Gives the standard ABP repository, Guid-keyed, for marketing activity orders.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingActivityOrdersRepository : IRepository<MarketingActivityOrders, Guid>
{
}
