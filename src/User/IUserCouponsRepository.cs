/*
 * ABP repository for UserCoupons keyed by Guid; new claims from UserCouponsManager are saved
 * through it.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUserCouponsRepository : IRepository<UserCoupons, Guid>
{
}
