/*
 * Gives the standard ABP repository, Guid-keyed, for marketing configs.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingConfigRepository : IRepository<MarketingConfig, Guid>
{
}
