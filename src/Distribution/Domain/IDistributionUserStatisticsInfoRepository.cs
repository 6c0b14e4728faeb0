/*
 * Declares the Guid-keyed ABP repository for DistributionUserStatisticsInfo, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionUserStatisticsInfoRepository : IRepository<DistributionUserStatisticsInfo, Guid>
{
}
