/*
 * ABP repository for UserExtends keyed by Guid, with only the standard operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUserExtendsRepository : IRepository<UserExtends, Guid>
{
}
