/*
 * Gives the standard ABP repository, Guid-keyed, for users' distribution levels.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardDistributionUserLevelsRepository : IRepository<EquityCardDistributionUserLevels, Guid>
{
}
