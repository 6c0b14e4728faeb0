/*
 * Gives EquityCardDistributionUserRelationship rows the stock ABP EF Core repository over
 * ShopDbContext, keyed by Guid, with no members beyond the inherited CRUD and query ones.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class EquityCardDistributionUserRelationshipRepository : EfCoreRepository<ShopDbContext, EquityCardDistributionUserRelationship, Guid>, IEquityCardDistributionUserRelationshipRepository
{
    public EquityCardDistributionUserRelationshipRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
