/*
 * Stock ABP EF Core repository for GoodsCollect rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GoodsCollectRepository : EfCoreRepository<ShopDbContext, GoodsCollect, Guid>, IGoodsCollectRepository
{
    public GoodsCollectRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
