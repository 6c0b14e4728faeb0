/*
 * Repository through which GoodsCollectManager's new favourites are saved, keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface IGoodsCollectRepository : IRepository<GoodsCollect, Guid>
{
}
