/*
 * ABP repository over Domain.Users.Users keyed by Guid, with the standard operations only.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUsersRepository : IRepository<Domain.Users.Users, Guid>
{
}
