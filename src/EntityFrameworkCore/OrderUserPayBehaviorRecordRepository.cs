/*
 * Gives OrderUserPayBehaviorRecord the plain ABP EF Core repository over ShopDbContext, keyed by
 * Guid, adding nothing to the inherited CRUD and query members.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class OrderUserPayBehaviorRecordRepository : EfCoreRepository<ShopDbContext, OrderUserPayBehaviorRecord, Guid>, IOrderUserPayBehaviorRecordRepository
{
    public OrderUserPayBehaviorRecordRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
