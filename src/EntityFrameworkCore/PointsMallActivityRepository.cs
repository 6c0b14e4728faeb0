/*
 * Stock ABP EF Core repository for PointsMallActivity rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Service;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class PointsMallActivityRepository : EfCoreRepository<ShopDbContext, PointsMallActivity, Guid>, IPointsMallActivityRepository
{
    public PointsMallActivityRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
