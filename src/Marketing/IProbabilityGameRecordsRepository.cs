/*
 * Gives the standard ABP repository, Guid-keyed, for lottery game records.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IProbabilityGameRecordsRepository : IRepository<ProbabilityGameRecords, Guid>
{
}
