/*
 * EF Core repository over ShopDbContext for ApplicationClients, supplying
 * IApplicationClientsRepository with ABP's generic operations only.
 */
using QuaviNia.XTime.Site.Application;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class ApplicationClientsRepository : EfCoreRepository<ShopDbContext, ApplicationClients, Guid>, IApplicationClientsRepository
{
    public ApplicationClientsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
