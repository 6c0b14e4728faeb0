/*
 * ABP repository for UserCommissions keyed by Guid, with only the standard operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUserCommissionsRepository : IRepository<UserCommissions, Guid>
{
}
