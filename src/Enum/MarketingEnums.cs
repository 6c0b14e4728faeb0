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
/// Whether a promotion order or a group-buy order is paid; unset (0) is not yet.
/// </summary>
public enum ShopPaymentStatus
{
    Paid = 1
}

/// <summary>
/// Whether a promotion's order is paid (MarketingActivityOrders.PaymentStatus).
/// </summary>
public enum PaymentStatus
{
    Paid = ShopPaymentStatus.Paid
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
    ExceedActivePrice = 2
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
