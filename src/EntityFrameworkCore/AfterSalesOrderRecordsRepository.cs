/*
 * EF Core repository over ShopDbContext for AfterSalesOrderRecords, supplying
 * IAfterSalesOrderRecordsRepository with ABP's generic operations and nothing more.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class AfterSalesOrderRecordsRepository : EfCoreRepository<ShopDbContext, AfterSalesOrderRecords, Guid>, IAfterSalesOrderRecordsRepository
{
    public AfterSalesOrderRecordsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
