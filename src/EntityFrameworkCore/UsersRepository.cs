/*
 * Stores the Users entity, reached through Domain.Users, in ShopDbContext. It adds nothing to
 * ABP's EfCoreRepository.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UsersRepository : EfCoreRepository<ShopDbContext, Domain.Users.Users, Guid>, IUsersRepository
{
    public UsersRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
