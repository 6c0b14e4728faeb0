/*
 * Provides EquityCardDistributionLevels with the plain ABP EF Core repository over ShopDbContext,
 * keyed by Guid, adding nothing to the inherited CRUD and query members.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class EquityCardDistributionLevelsRepository : EfCoreRepository<ShopDbContext, EquityCardDistributionLevels, Guid>, IEquityCardDistributionLevelsRepository
{
    public EquityCardDistributionLevelsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
