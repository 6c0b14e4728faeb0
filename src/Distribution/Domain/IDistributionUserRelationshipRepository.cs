/*
 * Declares the Guid-keyed ABP repository for DistributionUserRelationship, adding no queries.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Distribution;

public interface IDistributionUserRelationshipRepository : IRepository<DistributionUserRelationship, Guid>
{
}
