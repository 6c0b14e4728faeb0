/*
 * Builds new UserCoupons claims and flips their used flag in memory. It neither reads nor saves,
 * and each task it returns is already complete.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// Makes users' coupon claims, unused; the caller saves them through IUserCouponsRepository.
/// </summary>
public class UserCouponsManager : DomainService
{
    /// <summary>
    /// All coupon terms are copied from the caller as given. IsUsed is not assigned, so a new claim
    /// starts with the entity's default for it, and CreateTime is local time.
    /// </summary>
    public Task<UserCoupons> CreateAsync(string siteCode, Guid userId, Guid couponsId, string name, string synopsis, int couponsType,
        decimal couponsParam, decimal couponsCondition, DateTime validityStartTime, DateTime validityEndTime, string couponsImage,
        ShopGoodsCouponsType shopGoodsCouponsType) =>
        Task.FromResult(new UserCoupons
        {
            SiteCode = siteCode,
            UserId = userId,
            CouponsId = couponsId,
            Name = name,
            Synopsis = synopsis,
            CouponsType = couponsType,
            CouponsParam = couponsParam,
            CouponsCondition = couponsCondition,
            ValidityStartTime = validityStartTime,
            ValidityEndTime = validityEndTime,
            CouponsImage = couponsImage,
            ShopGoodsCouponsType = shopGoodsCouponsType,
            CreateTime = DateTime.Now
        });

    /// <summary>
    /// Changes only the flag; the caller must save.
    /// </summary>
    public Task UpdateIsUsedAsync(UserCoupons userCoupons, bool isUsed)
    {
        userCoupons.IsUsed = isUsed;
        return Task.CompletedTask;
    }
}
