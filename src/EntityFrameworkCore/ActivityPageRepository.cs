/*
 * EF Core repository over ShopDbContext for ActivityPage, supplying IActivityPageRepository with
 * ABP's generic queries and writes only.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class ActivityPageRepository : EfCoreRepository<ShopDbContext, ActivityPage, Guid>, IActivityPageRepository
{
    public ActivityPageRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
