/*
 * Gives the standard ABP repository, Guid-keyed, for group buys.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingGroupBuyRepository : IRepository<MarketingGroupBuy, Guid>
{
}
