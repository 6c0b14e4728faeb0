using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Enum;

/// <summary>
/// Marketing.Type under the names of the older promotion model.
/// </summary>
public static class MarketingType
{
    public const ShopMarketingType RushPurchase = ShopMarketingType.FlashSale;

    public const ShopMarketingType GroupPurchase = ShopMarketingType.GroupBy;

    public const ShopMarketingType Groupon = ShopMarketingType.GroupBy;

    public const ShopMarketingType OrderClearingDiscount = ShopMarketingType.FullDiscount;

    public const ShopMarketingType BuyGift = ShopMarketingType.FullGift;

    public const ShopMarketingType ProductHappyBuyMore = ShopMarketingType.ExtraBuy;

    public const ShopMarketingType NewUserExclusiveGift = ShopMarketingType.NewUserExclusiveGift;

    public const ShopMarketingType OrderComplaint = ShopMarketingType.OrderComplaint;

    public const ShopMarketingType BuySomeGoodsGetFree = ShopMarketingType.BuySomeGoodsGetFree;
}

/// <summary>
/// How an order discount of the older model applies (Marketing.EffectiveCondition).
/// </summary>
public enum EffectiveCondition
{
    /// <summary>Takes FullReduction off the order.</summary>
    FullReduction = 1,

    /// <summary>From Amount on, takes Discount.</summary>
    Full = 2
}

/// <summary>
/// Where the shopper buys: the store, or a group buy.
/// </summary>
public enum SalesChannelType
{
    Store = 1,

    Group = 2
}
