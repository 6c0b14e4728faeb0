/*
 * Stock ABP EF Core repository for EquityCardExchange rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class EquityCardExchangeRepository : EfCoreRepository<ShopDbContext, EquityCardExchange, Guid>, IEquityCardExchangeRepository
{
    public EquityCardExchangeRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
