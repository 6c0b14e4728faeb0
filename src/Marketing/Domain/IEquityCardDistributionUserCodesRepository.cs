/*
 * Gives the standard ABP repository, Guid-keyed, for holders' invite codes.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IEquityCardDistributionUserCodesRepository : IRepository<EquityCardDistributionUserCodes, Guid>
{
}
