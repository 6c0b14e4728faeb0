/*
 * Gives LinkedMallSubOrderAfterSale the plain ABP EF Core repository over ShopDbContext, keyed by
 * Guid, adding nothing to the inherited CRUD and query members.
 */
using QuaviNia.XTime.Shop.LinkedMall;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class LinkedMallSubOrderAfterSaleRepository : EfCoreRepository<ShopDbContext, LinkedMallSubOrderAfterSale, Guid>, ILinkedMallSubOrderAfterSaleRepository
{
    public LinkedMallSubOrderAfterSaleRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
