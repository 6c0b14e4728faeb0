/*
 * Stores UserRelationships, from the Distribution namespace, in ShopDbContext. It only inherits
 * ABP's EfCoreRepository behaviour.
 */
using QuaviNia.XTime.Shop.Distribution;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserRelationshipsRepository : EfCoreRepository<ShopDbContext, UserRelationships, Guid>, IUserRelationshipsRepository
{
    public UserRelationshipsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
