/*
 * EF Core repository over ShopDbContext for Applications, supplying IApplicationsRepository with
 * ABP's generic queries and writes only.
 */
using QuaviNia.XTime.Site.Application;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class ApplicationsRepository : EfCoreRepository<ShopDbContext, Applications, Guid>, IApplicationsRepository
{
    public ApplicationsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
