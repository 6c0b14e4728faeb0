/*
 * Declares the Guid-keyed ABP repository for DistributionUserGroups, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionUserGroupsRepository : IRepository<DistributionUserGroups, Guid>
{
}
