/*
 * Stock ABP EF Core repository for Regions in ShopDbContext; unlike the other repositories here,
 * its key is an int, not a Guid.
 */
using QuaviNia.XTime.Site.Common;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class RegionsRepository : EfCoreRepository<ShopDbContext, Regions, int>, IRegionsRepository
{
    public RegionsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
