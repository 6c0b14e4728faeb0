/*
 * Declares the Guid-keyed ABP repository for DistributionGroups, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionGroupsRepository : IRepository<DistributionGroups, Guid>
{
}
