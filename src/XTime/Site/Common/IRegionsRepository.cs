/*
 * Declares ABP's generic repository for Regions, keyed by int, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Common;

public interface IRegionsRepository : IRepository<Regions, int>
{
}
