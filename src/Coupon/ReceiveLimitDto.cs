using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Coupon;

/// <summary>
/// How many claims of a coupon one shopper may have in a period (all time, day, week, month or year).
/// </summary>
public class ReceiveLimitDto
{
    public LimitPurchaseType Type { get; set; }

    public int LimitCount { get; set; }
}
