namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// The kind of a member level (UserLevels.Type); the number is what promotion configs list (JoinLevelType).
/// </summary>
public enum ShopUserLevelType
{
    Level1 = 1,

    Level2 = 2
}

/// <summary>
/// Whether an order, a promotion order or a group-buy order is paid.
/// </summary>
public enum PaymentStatus
{
    Waitpayment = 0,

    Paid = 1,

    PayError = 2,

    /// <summary>The payment service answered with a state it does not document.</summary>
    Abnormal = 3,

    已付款 = Paid,

    Pay = Paid,

    Payment = Paid,

    Deducted = Paid,

    HasPaid = Paid,

    PayingUnpaid = Waitpayment
}

/// <summary>
/// PaymentStatus under the group buy's name.
/// </summary>
public static class ShopPaymentStatus
{
    public const PaymentStatus Paid = PaymentStatus.Paid;
}

/// <summary>
/// Whether a group buy has all its members.
/// </summary>
public enum ShopMarketingGroupBuyStatus
{
    /// <summary>Open: waiting for members.</summary>
    NotCompleted = 1,

    Completed = 2
}

/// <summary>
/// What a limited-time purchase allows past its limit.
/// </summary>
public enum TimeLimitExceedBuyType
{
    /// <summary>More may be bought at the normal price.</summary>
    AllActivePrice = 1,

    /// <summary>No more may be bought.</summary>
    ExceedActivePrice = 2,

    允许超限购买 = AllActivePrice,

    禁止超限购买 = ExceedActivePrice
}

/// <summary>
/// How the Nth-item discount is given.
/// </summary>
public enum ShopMarketingNthDiscountType
{
    /// <summary>A rate off the Nth item.</summary>
    Discount = 1,

    /// <summary>The Nth item free.</summary>
    Free = 2
}

/// <summary>
/// How a promotion goods row prices it (MarketingActivityGoods.DiscountType, an int): a discount in tenths, or a
/// special price.
/// </summary>
public static class ShopMarketingDiscountType
{
    public const int Discount = 1;

    public const int SpecialPrice = 2;
}

/// <summary>
/// PaymentStatus under the points-mall statistics' names.
/// </summary>
public static class PaymentStatusType
{
    public const PaymentStatus 支付成功 = PaymentStatus.Paid;
}
