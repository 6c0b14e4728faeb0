/*
 * Declares ABP's generic repository for LogisticsCompanies, keyed by Guid, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Common;

public interface ILogisticsCompaniesRepository : IRepository<LogisticsCompanies, Guid>
{
}
