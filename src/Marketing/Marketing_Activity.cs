using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// The states of group buys and their orders under the names of the shopper's side.
/// </summary>
public static class Marketing_Activity
{
    /// <summary>A group buy still waiting for members.</summary>
    public const ShopMarketingGroupBuyStatus ShopMarketingGroupBuyInProgress = ShopMarketingGroupBuyStatus.NotCompleted;

    /// <summary>A paid group-buy order.</summary>
    public const PaymentStatus ShopMarketingGroupBuyOrderPaymentComplete = ShopPaymentStatus.Paid;
}
