/*
 * Stores UserCapitalAccounts rows through ShopDbContext. Callers of IUserCapitalAccountsRepository
 * get exactly ABP's standard repository operations.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserCapitalAccountsRepository : EfCoreRepository<ShopDbContext, UserCapitalAccounts, Guid>, IUserCapitalAccountsRepository
{
    public UserCapitalAccountsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
