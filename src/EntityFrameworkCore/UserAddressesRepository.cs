/*
 * Stores and queries UserAddresses in ShopDbContext by Guid key. It adds nothing beyond ABP's
 * EfCoreRepository.
 */
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class UserAddressesRepository : EfCoreRepository<ShopDbContext, UserAddresses, Guid>, IUserAddressesRepository
{
    public UserAddressesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
