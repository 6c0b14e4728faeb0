/*
 * Stock ABP EF Core repository for OrderAddresses rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class OrderAddressesRepository : EfCoreRepository<ShopDbContext, OrderAddresses, Guid>, IOrderAddressesRepository
{
    public OrderAddressesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
