/*
 * Persists Sites, a type from the Site namespace, inside ShopDbContext. ISitesRepository callers
 * get ABP's standard operations.
 */
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class SitesRepository : EfCoreRepository<ShopDbContext, Sites, Guid>, ISitesRepository
{
    public SitesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
