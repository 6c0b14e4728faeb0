/*
 * Gives the standard ABP repository, Guid-keyed, for group-buy orders.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingGroupBuyOrderRepository : IRepository<MarketingGroupBuyOrder, Guid>
{
}
