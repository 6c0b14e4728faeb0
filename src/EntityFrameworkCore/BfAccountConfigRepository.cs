/*
 * EF Core repository over ShopDbContext for BfAccountConfig, supplying IBfAccountConfigRepository
 * with ABP's generic operations only.
 */
using QuaviNia.XTime.Shop.Service;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class BfAccountConfigRepository : EfCoreRepository<ShopDbContext, BfAccountConfig, Guid>, IBfAccountConfigRepository
{
    public BfAccountConfigRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
