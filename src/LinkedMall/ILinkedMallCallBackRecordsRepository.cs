/*
 * Gives LinkedMallCallBackRecords, keyed by Guid, ABP's standard repository operations, adding
 * none.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.LinkedMall;

public interface ILinkedMallCallBackRecordsRepository : IRepository<LinkedMallCallBackRecords, Guid>
{
}
