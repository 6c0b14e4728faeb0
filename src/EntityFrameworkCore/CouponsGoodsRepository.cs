/*
 * EF Core repository over ShopDbContext for CouponsGoods, supplying ICouponsGoodsRepository with
 * ABP's generic queries and writes only.
 */
using QuaviNia.XTime.Shop.Coupon;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class CouponsGoodsRepository : EfCoreRepository<ShopDbContext, CouponsGoods, Guid>, ICouponsGoodsRepository
{
    public CouponsGoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
