/*
 * EF Core repository over ShopDbContext for DistributionCommission, supplying
 * IDistributionCommissionRepository with ABP's generic operations and nothing more.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionCommissionRepository : EfCoreRepository<ShopDbContext, DistributionCommission, Guid>, IDistributionCommissionRepository
{
    public DistributionCommissionRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
