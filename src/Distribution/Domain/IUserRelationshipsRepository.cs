/*
 * Declares the Guid-keyed ABP repository for UserRelationships, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IUserRelationshipsRepository : IRepository<UserRelationships, Guid>
{
}
