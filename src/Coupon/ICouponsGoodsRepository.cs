/*
 * Declares the Guid-keyed ABP repository for CouponsGoods, adding nothing to IRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Coupon;

public interface ICouponsGoodsRepository : IRepository<CouponsGoods, Guid>
{
}
