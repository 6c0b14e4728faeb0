/*
 * Gives the standard ABP repository, Guid-keyed, for card records.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardRecordsRepository : IRepository<EquityCardRecords, Guid>
{
}
