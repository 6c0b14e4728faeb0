/*
 * Repository for GoodsInfo records by Guid key, with only ABP's standard operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface IGoodsInfoRepository : IRepository<GoodsInfo, Guid>
{
}
