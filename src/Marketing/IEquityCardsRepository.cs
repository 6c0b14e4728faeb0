/*
 * Gives the standard ABP repository, Guid-keyed, for equity cards.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardsRepository : IRepository<EquityCards, Guid>
{
}
