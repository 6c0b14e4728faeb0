/*
 * Declares the Guid-keyed ABP repository for DistributionCommission, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionCommissionRepository : IRepository<DistributionCommission, Guid>
{
}
