using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Coupon;

/// <summary>
/// A coupon of a site, for all goods or for or but the SKUs it lists (CouponsGoods). Shoppers claim it while it
/// is published, inside its release window and not all given out (RemainderCount); each claim is a UserCoupons
/// valid for ValidityCount days (ValidityType.DueDayCount) or until ValidityTime (ValidityType.DueTime).
/// </summary>
public class Coupons : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int CouponsType { get; set; }

    /// <summary>
    /// What the coupon is worth, by its CouponsType.
    /// </summary>
    public decimal CouponsParam { get; set; }

    /// <summary>
    /// The order amount from which it may be used; none is any amount.
    /// </summary>
    public decimal? CouponsCondition { get; set; }

    public DateTime ReleaseStartTime { get; set; }

    public DateTime ReleaseEndTime { get; set; }

    public ValidityType ValidityType { get; set; }

    public int ValidityCount { get; set; }

    public DateTime ValidityTime { get; set; }

    public ShopGoodsCouponsType ShopGoodsCouponsType { get; set; }

    public int ReleaseCount { get; set; }

    public int RemainderCount { get; set; }

    /// <summary>
    /// How many one shopper may claim per period, JSON of ReceiveLimitDto; empty is no limit.
    /// </summary>
    public string ReceiveLimit { get; set; }

    public string CouponsImage { get; set; }

    public ShopCouponsStatus Status { get; set; }
}
