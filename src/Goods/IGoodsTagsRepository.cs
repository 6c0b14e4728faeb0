/*
 * Repository for GoodsTags by Guid key, with only ABP's standard operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface IGoodsTagsRepository : IRepository<GoodsTags, Guid>
{
}
