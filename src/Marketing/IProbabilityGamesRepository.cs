/*
 * Gives the standard ABP repository, Guid-keyed, for lottery games.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IProbabilityGamesRepository : IRepository<ProbabilityGames, Guid>
{
}
