/*
 * Stock ABP EF Core repository for LinkedMallSubOrder rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.LinkedMall;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class LinkedMallSubOrderRepository : EfCoreRepository<ShopDbContext, LinkedMallSubOrder, Guid>, ILinkedMallSubOrderRepository
{
    public LinkedMallSubOrderRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
