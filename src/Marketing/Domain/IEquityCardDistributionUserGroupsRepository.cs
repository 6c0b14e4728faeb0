/*
 * Gives the standard ABP repository, Guid-keyed, for users' group memberships.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardDistributionUserGroupsRepository : IRepository<EquityCardDistributionUserGroups, Guid>
{
}
