/*
 * Gives generic CRUD and query access to AfterSalesOrderRecords rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IAfterSalesOrderRecordsRepository : IRepository<AfterSalesOrderRecords, Guid>
{
}
