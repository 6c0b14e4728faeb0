/*
 * ABP repository for Supplier aggregates keyed by Guid, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Supplier;

public interface ISupplierRepository : IRepository<Supplier, Guid>
{
}
