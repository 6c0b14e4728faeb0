/*
 * ABP repository for UserLevels keyed by Guid, with only the standard operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUserLevelsRepository : IRepository<UserLevels, Guid>
{
}
