/*
 * Gives the standard ABP repository, Guid-keyed, for card exchange entries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardExchangeRepository : IRepository<EquityCardExchange, Guid>
{
}
