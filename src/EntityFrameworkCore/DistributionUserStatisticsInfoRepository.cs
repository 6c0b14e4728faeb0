/*
 * Binds DistributionUserStatisticsInfo to the stock ABP EF Core repository on ShopDbContext, keyed
 * by Guid; every read and write comes from the inherited base members.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionUserStatisticsInfoRepository : EfCoreRepository<ShopDbContext, DistributionUserStatisticsInfo, Guid>, IDistributionUserStatisticsInfoRepository
{
    public DistributionUserStatisticsInfoRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
