/*
 * Stores and queries UserWithdrawal records through ShopDbContext by Guid key, with nothing beyond
 * ABP's base repository.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserWithdrawalRepository : EfCoreRepository<ShopDbContext, UserWithdrawal, Guid>, IUserWithdrawalRepository
{
    public UserWithdrawalRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
