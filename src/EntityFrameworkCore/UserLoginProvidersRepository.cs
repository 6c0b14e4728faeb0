/*
 * Persists UserLoginProviders, a type from the Site.User namespace, in ShopDbContext. It has ABP's
 * standard repository operations only.
 */
using QuaviNia.XTime.Site.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserLoginProvidersRepository : EfCoreRepository<ShopDbContext, UserLoginProviders, Guid>, IUserLoginProvidersRepository
{
    public UserLoginProvidersRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
