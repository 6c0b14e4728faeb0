/*
 * Gives the standard ABP repository, Guid-keyed, for marketing notice logs.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingNoticeLogRepository : IRepository<MarketingNoticeLog, Guid>
{
}
