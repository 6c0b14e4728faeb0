/*
 * Gives ISignInRepository callers ABP's standard SignIn operations over ShopDbContext, keyed by
 * Guid, with nothing added.
 */
using QuaviNia.XTime.Shop.Shop;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class SignInRepository : EfCoreRepository<ShopDbContext, SignIn, Guid>, ISignInRepository
{
    public SignInRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
