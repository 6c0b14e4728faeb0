/*
 * Stock ABP EF Core repository for PointsMallActivityOrder rows in ShopDbContext, keyed by Guid;
 * every member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Service;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class PointsMallActivityOrderRepository : EfCoreRepository<ShopDbContext, PointsMallActivityOrder, Guid>, IPointsMallActivityOrderRepository
{
    public PointsMallActivityOrderRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
