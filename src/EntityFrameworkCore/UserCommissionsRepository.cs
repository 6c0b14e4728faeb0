/*
 * Stores UserCommissions by Guid key in ShopDbContext. It only inherits ABP's EfCoreRepository
 * behaviour for IUserCommissionsRepository callers.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserCommissionsRepository : EfCoreRepository<ShopDbContext, UserCommissions, Guid>, IUserCommissionsRepository
{
    public UserCommissionsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
