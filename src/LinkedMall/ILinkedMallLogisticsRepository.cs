/*
 * Gives LinkedMallLogistics, keyed by Guid, ABP's standard repository operations and no others.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.LinkedMall;

public interface ILinkedMallLogisticsRepository : IRepository<LinkedMallLogistics, Guid>
{
}
