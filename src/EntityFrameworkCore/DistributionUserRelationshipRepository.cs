/*
 * Gives DistributionUserRelationship rows the stock ABP EF Core repository over ShopDbContext,
 * keyed by Guid, with no members beyond the inherited CRUD and query ones.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class DistributionUserRelationshipRepository : EfCoreRepository<ShopDbContext, DistributionUserRelationship, Guid>, IDistributionUserRelationshipRepository
{
    public DistributionUserRelationshipRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
