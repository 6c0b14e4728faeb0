/*
 * Gives IUserCouponsRepository callers ABP's standard operations over UserCoupons stored in
 * ShopDbContext, keyed by Guid.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserCouponsRepository : EfCoreRepository<ShopDbContext, UserCoupons, Guid>, IUserCouponsRepository
{
    public UserCouponsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
