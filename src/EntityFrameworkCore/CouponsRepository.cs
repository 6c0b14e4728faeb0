/*
 * EF Core repository over ShopDbContext for Coupons, supplying ICouponsRepository with ABP's
 * generic queries and writes.
 */
using QuaviNia.XTime.Shop.Coupon;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class CouponsRepository : EfCoreRepository<ShopDbContext, Coupons, Guid>, ICouponsRepository
{
    public CouponsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
