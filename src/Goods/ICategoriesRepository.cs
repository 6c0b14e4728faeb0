/*
 * Repository for Categories by Guid key, with only ABP's standard operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface ICategoriesRepository : IRepository<Categories, Guid>
{
}
