/*
 * Stores and queries UserExtends through ShopDbContext by Guid key. It adds nothing beyond ABP's
 * EfCoreRepository.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserExtendsRepository : EfCoreRepository<ShopDbContext, UserExtends, Guid>, IUserExtendsRepository
{
    public UserExtendsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
