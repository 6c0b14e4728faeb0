/*
 * Stores Supplier entities in ShopDbContext. The type is written Supplier.Supplier because the
 * namespace Supplier and the class share a name.
 */
using QuaviNia.XTime.Shop.Supplier;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class SupplierRepository : EfCoreRepository<ShopDbContext, Supplier.Supplier, Guid>, ISupplierRepository
{
    public SupplierRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
