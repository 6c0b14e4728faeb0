/*
 * Stock ABP EF Core repository for LinkedMallProcureGoods rows in ShopDbContext, keyed by Guid;
 * every member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.LinkedMall;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class LinkedMallProcureGoodsRepository : EfCoreRepository<ShopDbContext, LinkedMallProcureGoods, Guid>, ILinkedMallProcureGoodsRepository
{
    public LinkedMallProcureGoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
