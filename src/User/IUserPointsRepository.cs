/*
 * ABP repository for UserPoints keyed by Guid, with no extra queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUserPointsRepository : IRepository<UserPoints, Guid>
{
}
