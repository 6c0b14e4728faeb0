/*
 * Declares ABP's generic repository for UserLogins, keyed by Guid, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.User;

public interface IUserLoginsRepository : IRepository<UserLogins, Guid>
{
}
