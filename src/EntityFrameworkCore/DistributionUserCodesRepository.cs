/*
 * EF Core repository over ShopDbContext for DistributionUserCodes, supplying
 * IDistributionUserCodesRepository with ABP's generic operations and nothing more.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionUserCodesRepository : EfCoreRepository<ShopDbContext, DistributionUserCodes, Guid>, IDistributionUserCodesRepository
{
    public DistributionUserCodesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
