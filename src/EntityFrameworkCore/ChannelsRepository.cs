/*
 * EF Core repository over ShopDbContext for Channels, supplying IChannelsRepository with ABP's
 * generic queries and writes.
 */
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class ChannelsRepository : EfCoreRepository<ShopDbContext, Channels, Guid>, IChannelsRepository
{
    public ChannelsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
