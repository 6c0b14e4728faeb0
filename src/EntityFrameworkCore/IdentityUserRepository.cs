using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

/// <summary>
/// The identity users in the shop's database; their details are their logins.
/// </summary>
public class IdentityUserRepository : EfCoreRepository<ShopDbContext, IdentityUser, Guid>, IIdentityUserRepository
{
    public IdentityUserRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }

    protected override IQueryable<IdentityUser> IncludeDetails(IQueryable<IdentityUser> query) => query.Include(x => x.Logins);
}
