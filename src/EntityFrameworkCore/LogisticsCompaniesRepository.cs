/*
 * Stock ABP EF Core repository for LogisticsCompanies in ShopDbContext, keyed by Guid, over an
 * entity from the Site.Common namespace.
 */
using QuaviNia.XTime.Site.Common;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class LogisticsCompaniesRepository : EfCoreRepository<ShopDbContext, LogisticsCompanies, Guid>, ILogisticsCompaniesRepository
{
    public LogisticsCompaniesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
