/*
 * Stock ABP EF Core repository for MarketingActivityGoods rows in ShopDbContext, keyed by Guid;
 * every member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class MarketingActivityGoodsRepository : EfCoreRepository<ShopDbContext, MarketingActivityGoods, Guid>, IMarketingActivityGoodsRepository
{
    public MarketingActivityGoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
