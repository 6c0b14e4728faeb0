/*
 * ABP EF Core repository for Marketing rows in ShopDbContext, keyed by Guid. Its one addition is
 * an UpdateAsync overload that passes a whole list to the inherited UpdateManyAsync in a single
 * call.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class MarketingRepository : EfCoreRepository<ShopDbContext, Marketing.Marketing, Guid>, IMarketingRepository
{
    public MarketingRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }

    public Task UpdateAsync(List<Marketing.Marketing> marketings) => UpdateManyAsync(marketings);
}
