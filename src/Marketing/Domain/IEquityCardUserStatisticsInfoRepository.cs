/*
 * Gives the standard ABP repository, Guid-keyed, for holders' card statistics.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardUserStatisticsInfoRepository : IRepository<EquityCardUserStatisticsInfo, Guid>
{
}
