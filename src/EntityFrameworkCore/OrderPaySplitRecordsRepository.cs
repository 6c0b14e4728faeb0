/*
 * Stock ABP EF Core repository for OrderPaySplitRecords rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class OrderPaySplitRecordsRepository : EfCoreRepository<ShopDbContext, OrderPaySplitRecords, Guid>, IOrderPaySplitRecordsRepository
{
    public OrderPaySplitRecordsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
