/*
 * Gives LinkedMallSubOrder, keyed by Guid, ABP's standard repository operations and no others.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.LinkedMall;

public interface ILinkedMallSubOrderRepository : IRepository<LinkedMallSubOrder, Guid>
{
}
