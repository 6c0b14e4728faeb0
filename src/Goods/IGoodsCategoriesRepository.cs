/*
 * Repository for GoodsCategories by Guid key, with ABP's standard operations only.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface IGoodsCategoriesRepository : IRepository<GoodsCategories, Guid>
{
}
