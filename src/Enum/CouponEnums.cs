namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Whether a coupon is out for shoppers to claim; unset (0) is not yet.
/// </summary>
public enum ShopCouponsStatus
{
    Published = 1
}

/// <summary>
/// How long a claimed coupon is valid.
/// </summary>
public enum ValidityType
{
    /// <summary>Coupons.ValidityCount days from the claim.</summary>
    DueDayCount = 1,

    /// <summary>Until Coupons.ValidityTime.</summary>
    DueTime = 2
}

/// <summary>
/// The period of a per-shopper limit.
/// </summary>
public enum LimitPurchaseType
{
    LimitAll = 1,

    LimitDay = 2,

    LimitWeek = 3,

    LimitMonth = 4,

    LimitYear = 5
}

/// <summary>
/// Which of my coupons to list; unset lists them all.
/// </summary>
public enum CouponUseType
{
    /// <summary>Valid now and not used.</summary>
    Usable = 1,

    Used = 2,

    /// <summary>Expired unused.</summary>
    Invalid = 3
}

/// <summary>
/// Marketing.Status as the shop's side names it, and a promotion's state for the shopper: running now
/// (InProgress) or to come (UpComing).
/// </summary>
public static class ShopMarketingStatus
{
    public const QuaviNia.XTime.Enum.Status InProgress = QuaviNia.XTime.Enum.Status.Display;

    public const QuaviNia.XTime.Enum.Status UpComing = QuaviNia.XTime.Enum.Status.Pending;

    /// <summary>The order's and the extra-buy page's names of a shown promotion.</summary>
    public const QuaviNia.XTime.Enum.Status Open = QuaviNia.XTime.Enum.Status.Display;

    public const QuaviNia.XTime.Enum.Status Normal = QuaviNia.XTime.Enum.Status.Display;

    /// <summary>The promotion admin's name of a shown promotion.</summary>
    public const QuaviNia.XTime.Enum.Status Enable = QuaviNia.XTime.Enum.Status.Display;
}
