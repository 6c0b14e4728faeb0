/*
 * Stock ABP EF Core repository for LinkedMallMainOrder rows in ShopDbContext, keyed by Guid; every
 * member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.LinkedMall;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class LinkedMallMainOrderRepository : EfCoreRepository<ShopDbContext, LinkedMallMainOrder, Guid>, ILinkedMallMainOrderRepository
{
    public LinkedMallMainOrderRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
