/*
 * Stock ABP EF Core repository for MysteryCodes rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class MysteryCodesRepository : EfCoreRepository<ShopDbContext, MysteryCodes, Guid>, IMysteryCodesRepository
{
    public MysteryCodesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
