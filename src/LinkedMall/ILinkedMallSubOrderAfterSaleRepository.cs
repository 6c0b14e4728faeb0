/*
 * Gives LinkedMallSubOrderAfterSale, keyed by Guid, ABP's standard repository operations and no
 * others.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.LinkedMall;

public interface ILinkedMallSubOrderAfterSaleRepository : IRepository<LinkedMallSubOrderAfterSale, Guid>
{
}
