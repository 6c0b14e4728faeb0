/*
 * Declares ABP's generic repository for ApplicationClients, keyed by Guid, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Application;

public interface IApplicationClientsRepository : IRepository<ApplicationClients, Guid>
{
}
