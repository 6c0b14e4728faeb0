/*
 * Gives the standard ABP repository, Guid-keyed, for marketing activity goods.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingActivityGoodsRepository : IRepository<MarketingActivityGoods, Guid>
{
}
