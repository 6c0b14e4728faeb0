/*
 * EF Core repository over ShopDbContext for DistributionGroups, supplying
 * IDistributionGroupsRepository with ABP's generic operations only.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionGroupsRepository : EfCoreRepository<ShopDbContext, DistributionGroups, Guid>, IDistributionGroupsRepository
{
    public DistributionGroupsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
