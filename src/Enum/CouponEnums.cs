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
/// Marketing.Status (an int column) as the coupon and order code name it.
/// </summary>
public static class ShopMarketingStatus
{
    /// <summary>Enabled; whether it runs now is its StartTime and EndTime.</summary>
    public const int InProgress = 1;
}
