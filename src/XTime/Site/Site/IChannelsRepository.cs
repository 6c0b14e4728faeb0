/*
 * Declares ABP's generic repository for Channels, keyed by Guid, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Site;

public interface IChannelsRepository : IRepository<Channels, Guid>
{
}
