namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// The values of Marketing.Status and MarketingActivityGoods.Status (int columns) under the names the code uses.
/// </summary>
public static class MarketingStatus
{
    public const int Disable = 0;

    public const int Enabled = 1;

    /// <summary>Enabled; whether it runs now is its StartTime and EndTime.</summary>
    public const int InProgress = Enabled;
}

/// <summary>
/// Marketing.GoodsJoinType under the older names.
/// </summary>
public static class GoodsJoinType
{
    public const QuaviNia.XTime.Shop.Enum.ShopMarketingGoodsJoinType Specified = QuaviNia.XTime.Shop.Enum.ShopMarketingGoodsJoinType.ShopGoodsPart;
}

/// <summary>
/// MarketingActivityGoods.GoodType under the older names.
/// </summary>
public static class GoodType
{
    public const QuaviNia.XTime.Shop.Enum.ShopMarketingGoodType Normal = QuaviNia.XTime.Shop.Enum.ShopMarketingGoodType.Normal;

    public const QuaviNia.XTime.Shop.Enum.ShopMarketingGoodType Effective = Normal;
}
