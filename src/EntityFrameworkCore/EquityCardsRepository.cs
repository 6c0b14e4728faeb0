/*
 * Stock ABP EF Core repository for EquityCards in ShopDbContext, keyed by Guid; all behaviour is
 * inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class EquityCardsRepository : EfCoreRepository<ShopDbContext, EquityCards, Guid>, IEquityCardsRepository
{
    public EquityCardsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
