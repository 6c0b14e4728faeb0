/*
 * Gives IUserPointsRepository callers ABP's standard operations over UserPoints held in
 * ShopDbContext, keyed by Guid.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserPointsRepository : EfCoreRepository<ShopDbContext, UserPoints, Guid>, IUserPointsRepository
{
    public UserPointsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
