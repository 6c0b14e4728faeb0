/*
 * EF Core repository over ShopDbContext for DistributionCommissionCalcLogs, supplying
 * IDistributionCommissionCalcLogsRepository with ABP's generic queries and writes and nothing
 * more.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionCommissionCalcLogsRepository : EfCoreRepository<ShopDbContext, DistributionCommissionCalcLogs, Guid>, IDistributionCommissionCalcLogsRepository
{
    public DistributionCommissionCalcLogsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
