/*
 * Gives the standard ABP repository, Guid-keyed, for marketing statistics.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingStatisticRepository : IRepository<MarketingStatistic, Guid>
{
}
