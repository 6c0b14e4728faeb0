/*
 * Declares the Guid-keyed ABP repository for Coupons, adding nothing to IRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Coupon;

public interface ICouponsRepository : IRepository<Coupons, Guid>
{
}
