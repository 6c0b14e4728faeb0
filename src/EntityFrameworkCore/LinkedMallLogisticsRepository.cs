/*
 * Stock ABP EF Core repository for LinkedMallLogistics rows in ShopDbContext, keyed by Guid; every
 * member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.LinkedMall;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class LinkedMallLogisticsRepository : EfCoreRepository<ShopDbContext, LinkedMallLogistics, Guid>, ILinkedMallLogisticsRepository
{
    public LinkedMallLogisticsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
