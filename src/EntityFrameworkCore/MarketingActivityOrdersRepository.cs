/*
 * Stock ABP EF Core repository for MarketingActivityOrders rows in ShopDbContext, keyed by Guid;
 * every member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class MarketingActivityOrdersRepository : EfCoreRepository<ShopDbContext, MarketingActivityOrders, Guid>, IMarketingActivityOrdersRepository
{
    public MarketingActivityOrdersRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
