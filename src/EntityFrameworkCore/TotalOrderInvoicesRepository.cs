/*
 * Stores TotalOrderInvoices by Guid key through ShopDbContext. It only inherits what ABP's
 * EfCoreRepository provides to ITotalOrderInvoicesRepository callers.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class TotalOrderInvoicesRepository : EfCoreRepository<ShopDbContext, TotalOrderInvoices, Guid>, ITotalOrderInvoicesRepository
{
    public TotalOrderInvoicesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
