/*
 * Declares ABP's generic repository for UserLoginProviders, keyed by Guid, and adds nothing to it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.User;

public interface IUserLoginProvidersRepository : IRepository<UserLoginProviders, Guid>
{
}
