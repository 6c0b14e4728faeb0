/*
 * Gives the standard ABP repository, Guid-keyed, for distribution user relationships.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardDistributionUserRelationshipRepository : IRepository<EquityCardDistributionUserRelationship, Guid>
{
}
