/*
 * Gives the standard ABP repository, Guid-keyed, for marketing sessions.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingSessionRepository : IRepository<MarketingSession, Guid>
{
}
