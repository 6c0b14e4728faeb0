/*
 * Builds and edits Coupons entities in memory. Creation fixes the site code, then hands every
 * other field to the same update routine, so both paths assign fields identically. No value is
 * checked here. Each method returns an already completed task, so awaiting it does no further
 * work.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Coupon.Manager;

/// <summary>
/// Makes and changes coupons; the caller saves them through ICouponsRepository.
/// </summary>
public class CouponsManager : DomainService
{
    public async Task<Coupons> CreateAsync(string siteCode, string name, string synopsis, int couponsType, decimal couponsParam,
        decimal? couponsCondition, DateTime releaseStartTime, DateTime releaseEndTime, ValidityType validityType, int validityCount,
        DateTime validityTime, ShopGoodsCouponsType shopGoodsCouponsType, int releaseCount, int remainderCount, string receiveLimit,
        string couponsImage, ShopCouponsStatus status)
    {
        // SiteCode is set only here; UpdateAsync never changes it, so a coupon stays on the site
        // it was made for.
        var coupons = new Coupons { SiteCode = siteCode };
        await UpdateAsync(coupons, name, synopsis, couponsType, couponsParam, couponsCondition, releaseStartTime, releaseEndTime, validityType,
            validityCount, validityTime, shopGoodsCouponsType, releaseCount, remainderCount, receiveLimit, couponsImage, status);
        return coupons;
    }

    /// <summary>
    /// Overwrites all sixteen editable fields without checks, so a field meant to stay unchanged
    /// must be passed with its current value; RemainderCount is taken as given, not derived from
    /// ReleaseCount.
    /// </summary>
    public Task UpdateAsync(Coupons coupons, string name, string synopsis, int couponsType, decimal couponsParam, decimal? couponsCondition,
        DateTime releaseStartTime, DateTime releaseEndTime, ValidityType validityType, int validityCount, DateTime validityTime,
        ShopGoodsCouponsType shopGoodsCouponsType, int releaseCount, int remainderCount, string receiveLimit, string couponsImage,
        ShopCouponsStatus status)
    {
        coupons.Name = name;
        coupons.Synopsis = synopsis;
        coupons.CouponsType = couponsType;
        coupons.CouponsParam = couponsParam;
        coupons.CouponsCondition = couponsCondition;
        coupons.ReleaseStartTime = releaseStartTime;
        coupons.ReleaseEndTime = releaseEndTime;
        coupons.ValidityType = validityType;
        coupons.ValidityCount = validityCount;
        coupons.ValidityTime = validityTime;
        coupons.ShopGoodsCouponsType = shopGoodsCouponsType;
        coupons.ReleaseCount = releaseCount;
        coupons.RemainderCount = remainderCount;
        coupons.ReceiveLimit = receiveLimit;
        coupons.CouponsImage = couponsImage;
        coupons.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes only Status, leaving the release window, validity and counts as they are.
    /// </summary>
    public Task UpdateStatus(Coupons coupons, ShopCouponsStatus status)
    {
        coupons.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// One more of the coupon is given out.
    /// </summary>
    public Task UpdateRemainderCount(Coupons coupons)
    {
        // No lower bound here: a coupon at 0 goes to -1, so the remaining-count check falls to the
        // caller.
        coupons.RemainderCount -= 1;
        return Task.CompletedTask;
    }
}
