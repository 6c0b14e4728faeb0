/*
 * Stock ABP EF Core repository for Orders in ShopDbContext, keyed by Guid; behaviour is entirely
 * inherited.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class OrdersRepository : EfCoreRepository<ShopDbContext, Orders, Guid>, IOrdersRepository
{
    public OrdersRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
