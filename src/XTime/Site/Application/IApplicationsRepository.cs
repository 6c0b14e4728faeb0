/*
 * Declares ABP's generic repository for Applications, keyed by Guid, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Application;

public interface IApplicationsRepository : IRepository<Applications, Guid>
{
}
