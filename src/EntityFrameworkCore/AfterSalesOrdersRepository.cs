/*
 * EF Core repository over ShopDbContext for AfterSalesOrders, supplying
 * IAfterSalesOrdersRepository with ABP's generic operations only.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class AfterSalesOrdersRepository : EfCoreRepository<ShopDbContext, AfterSalesOrders, Guid>, IAfterSalesOrdersRepository
{
    public AfterSalesOrdersRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
