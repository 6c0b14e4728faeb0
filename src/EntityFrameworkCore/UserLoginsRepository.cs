/*
 * Stores UserLogins, from the Site.User namespace, in ShopDbContext by Guid key. It adds nothing
 * to ABP's EfCoreRepository.
 */
using QuaviNia.XTime.Site.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserLoginsRepository : EfCoreRepository<ShopDbContext, UserLogins, Guid>, IUserLoginsRepository
{
    public UserLoginsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
