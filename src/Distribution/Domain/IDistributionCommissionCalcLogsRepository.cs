/*
 * Declares the Guid-keyed ABP repository for DistributionCommissionCalcLogs, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionCommissionCalcLogsRepository : IRepository<DistributionCommissionCalcLogs, Guid>
{
}
