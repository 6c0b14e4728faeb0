/*
 * EF Core repository over ShopDbContext for AfterSalesOrderGoods, supplying
 * IAfterSalesOrderGoodsRepository with ABP's generic operations only.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class AfterSalesOrderGoodsRepository : EfCoreRepository<ShopDbContext, AfterSalesOrderGoods, Guid>, IAfterSalesOrderGoodsRepository
{
    public AfterSalesOrderGoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
