/*
 * Binds EquityCardDistributionUserGroups to the stock ABP EF Core repository on ShopDbContext,
 * keyed by Guid; every read and write comes from the inherited base members.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class EquityCardDistributionUserGroupsRepository : EfCoreRepository<ShopDbContext, EquityCardDistributionUserGroups, Guid>, IEquityCardDistributionUserGroupsRepository
{
    public EquityCardDistributionUserGroupsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
