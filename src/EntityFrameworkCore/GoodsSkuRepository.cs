/*
 * Stock ABP EF Core repository for GoodsSKU rows in ShopDbContext, keyed by Guid; behaviour is
 * entirely inherited.
 */
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GoodsSkuRepository : EfCoreRepository<ShopDbContext, GoodsSKU, Guid>, IGoodsSkuRepository
{
    public GoodsSkuRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
