/*
 * Gives the standard ABP repository, Guid-keyed, for lottery game prizes.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IProbabilityGamePrizesRepository : IRepository<ProbabilityGamePrizes, Guid>
{
}
