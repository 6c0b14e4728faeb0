/*
 * Declares the Guid-keyed ABP repository for MysteryCodes, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IMysteryCodesRepository : IRepository<MysteryCodes, Guid>
{
}
