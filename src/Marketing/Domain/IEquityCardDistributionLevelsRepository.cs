/*
 * Gives the standard ABP repository, Guid-keyed, for distribution levels.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardDistributionLevelsRepository : IRepository<EquityCardDistributionLevels, Guid>
{
}
