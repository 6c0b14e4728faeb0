/*
 * EF Core repository over ShopDbContext for DistributionLevels, supplying
 * IDistributionLevelsRepository with ABP's generic operations only.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionLevelsRepository : EfCoreRepository<ShopDbContext, DistributionLevels, Guid>, IDistributionLevelsRepository
{
    public DistributionLevelsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
