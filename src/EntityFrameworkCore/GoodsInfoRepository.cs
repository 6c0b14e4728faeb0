/*
 * Stock ABP EF Core repository for GoodsInfo rows in ShopDbContext, keyed by Guid; behaviour is
 * entirely inherited.
 */
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GoodsInfoRepository : EfCoreRepository<ShopDbContext, GoodsInfo, Guid>, IGoodsInfoRepository
{
    public GoodsInfoRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
