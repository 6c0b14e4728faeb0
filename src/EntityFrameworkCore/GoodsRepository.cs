using QuaviNia.XTime.Shop.Goods;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GoodsRepository : EfCoreRepository<ShopDbContext, Goods.Goods, Guid>, IGoodsRepository
{
    public GoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
