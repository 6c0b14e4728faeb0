/*
 * Repository for GoodsSKU entities by Guid key, adding nothing to ABP's operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface IGoodsSkuRepository : IRepository<GoodsSKU, Guid>
{
}
