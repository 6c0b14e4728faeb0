/*
 * Gives the standard ABP repository, Guid-keyed, for card record statistics.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardRecordStatisticsInfoRepository : IRepository<EquityCardRecordStatisticsInfo, Guid>
{
}
