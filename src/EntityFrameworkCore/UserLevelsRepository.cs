/*
 * Stores UserLevels by Guid key through ShopDbContext. It only inherits ABP's EfCoreRepository
 * operations.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserLevelsRepository : EfCoreRepository<ShopDbContext, UserLevels, Guid>, IUserLevelsRepository
{
    public UserLevelsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
