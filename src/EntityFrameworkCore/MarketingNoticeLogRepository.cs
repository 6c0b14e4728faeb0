/*
 * Stock ABP EF Core repository for MarketingNoticeLog rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class MarketingNoticeLogRepository : EfCoreRepository<ShopDbContext, MarketingNoticeLog, Guid>, IMarketingNoticeLogRepository
{
    public MarketingNoticeLogRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
