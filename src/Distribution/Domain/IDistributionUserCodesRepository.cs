/*
 * Declares the Guid-keyed ABP repository for DistributionUserCodes, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionUserCodesRepository : IRepository<DistributionUserCodes, Guid>
{
}
