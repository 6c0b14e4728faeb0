/*
 * Stock ABP EF Core repository for GoodsTags rows in ShopDbContext, keyed by Guid; behaviour is
 * entirely inherited.
 */
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GoodsTagsRepository : EfCoreRepository<ShopDbContext, GoodsTags, Guid>, IGoodsTagsRepository
{
    public GoodsTagsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
