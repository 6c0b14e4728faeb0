/*
 * Stock ABP EF Core repository for OrderGoods rows in ShopDbContext, keyed by Guid; all behaviour
 * is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class OrderGoodsRepository : EfCoreRepository<ShopDbContext, OrderGoods, Guid>, IOrderGoodsRepository
{
    public OrderGoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
