/*
 * Binds EquityCardDistributionUserCodes to the stock ABP EF Core repository on ShopDbContext,
 * keyed by Guid; every read and write comes from the inherited base members.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class EquityCardDistributionUserCodesRepository : EfCoreRepository<ShopDbContext, EquityCardDistributionUserCodes, Guid>, IEquityCardDistributionUserCodesRepository
{
    public EquityCardDistributionUserCodesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
