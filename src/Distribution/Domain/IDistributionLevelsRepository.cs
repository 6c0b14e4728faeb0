/*
 * Declares the Guid-keyed ABP repository for DistributionLevels, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionLevelsRepository : IRepository<DistributionLevels, Guid>
{
}
