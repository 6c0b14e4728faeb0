/*
 * Gives ITotalOrdersRepository callers ABP's standard create, read, update and delete over
 * TotalOrders in ShopDbContext, with nothing added.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class TotalOrdersRepository : EfCoreRepository<ShopDbContext, TotalOrders, Guid>, ITotalOrdersRepository
{
    public TotalOrdersRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
