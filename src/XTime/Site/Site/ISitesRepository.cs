/*
 * Declares ABP's generic repository for Sites, keyed by Guid, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Site;

public interface ISitesRepository : IRepository<Sites, Guid>
{
}
