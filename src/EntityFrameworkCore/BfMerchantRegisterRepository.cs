/*
 * EF Core repository over ShopDbContext for BfMerchantRegister, supplying
 * IBfMerchantRegisterRepository with ABP's generic operations only.
 */
using QuaviNia.XTime.Shop.Service;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class BfMerchantRegisterRepository : EfCoreRepository<ShopDbContext, BfMerchantRegister, Guid>, IBfMerchantRegisterRepository
{
    public BfMerchantRegisterRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
