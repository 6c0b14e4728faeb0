/*
 * EF Core repository over ShopDbContext for DistributionUserGroups, supplying
 * IDistributionUserGroupsRepository with ABP's generic operations and nothing more.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionUserGroupsRepository : EfCoreRepository<ShopDbContext, DistributionUserGroups, Guid>, IDistributionUserGroupsRepository
{
    public DistributionUserGroupsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
