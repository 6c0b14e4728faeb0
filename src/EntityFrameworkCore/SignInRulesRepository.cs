/*
 * Stores and queries SignInRules through ShopDbContext by Guid key. It only inherits ABP's
 * EfCoreRepository behaviour.
 */
using QuaviNia.XTime.Shop.Shop;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class SignInRulesRepository : EfCoreRepository<ShopDbContext, SignInRules, Guid>, ISignInRulesRepository
{
    public SignInRulesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
