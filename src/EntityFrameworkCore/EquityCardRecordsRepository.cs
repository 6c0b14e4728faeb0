/*
 * Stock ABP EF Core repository for EquityCardRecords rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class EquityCardRecordsRepository : EfCoreRepository<ShopDbContext, EquityCardRecords, Guid>, IEquityCardRecordsRepository
{
    public EquityCardRecordsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
