/*
 * Stock ABP EF Core repository for ProbabilityGameRecords rows in ShopDbContext, keyed by Guid;
 * every member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class ProbabilityGameRecordsRepository : EfCoreRepository<ShopDbContext, ProbabilityGameRecords, Guid>, IProbabilityGameRecordsRepository
{
    public ProbabilityGameRecordsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
