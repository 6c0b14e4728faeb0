/*
 * Stores and queries SignInPrize entities in ShopDbContext by Guid key. It adds nothing to ABP's
 * EfCoreRepository and serves callers of ISignInPrizeRepository.
 */
using QuaviNia.XTime.Shop.Shop;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class SignInPrizeRepository : EfCoreRepository<ShopDbContext, SignInPrize, Guid>, ISignInPrizeRepository
{
    public SignInPrizeRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
