/*
 * EF Core repository over ShopDbContext for Categories, supplying ICategoriesRepository with ABP's
 * generic queries and writes only.
 */
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class CategoriesRepository : EfCoreRepository<ShopDbContext, Categories, Guid>, ICategoriesRepository
{
    public CategoriesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
