/*
 * Stores UserInvoiceTitles in ShopDbContext. Callers of IUserInvoiceTitlesRepository get only
 * ABP's inherited create, read, update and delete.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserInvoiceTitlesRepository : EfCoreRepository<ShopDbContext, UserInvoiceTitles, Guid>, IUserInvoiceTitlesRepository
{
    public UserInvoiceTitlesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
