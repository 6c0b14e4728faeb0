/*
 * Gives the standard ABP repository, Guid-keyed, for distribution groups.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardDistributionGroupsRepository : IRepository<EquityCardDistributionGroups, Guid>
{
}
