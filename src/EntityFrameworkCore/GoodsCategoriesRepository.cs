/*
 * Stock ABP EF Core repository for GoodsCategories link rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GoodsCategoriesRepository : EfCoreRepository<ShopDbContext, GoodsCategories, Guid>, IGoodsCategoriesRepository
{
    public GoodsCategoriesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
