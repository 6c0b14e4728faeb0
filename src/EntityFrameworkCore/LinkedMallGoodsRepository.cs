/*
 * Stock ABP EF Core repository for LinkedMallGoods rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.LinkedMall;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class LinkedMallGoodsRepository : EfCoreRepository<ShopDbContext, LinkedMallGoods, Guid>, ILinkedMallGoodsRepository
{
    public LinkedMallGoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
