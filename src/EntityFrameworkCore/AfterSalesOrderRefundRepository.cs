/*
 * EF Core repository over ShopDbContext for AfterSalesOrderRefund, supplying
 * IAfterSalesOrderRefundRepository with ABP's generic operations and nothing more.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class AfterSalesOrderRefundRepository : EfCoreRepository<ShopDbContext, AfterSalesOrderRefund, Guid>, IAfterSalesOrderRefundRepository
{
    public AfterSalesOrderRefundRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
