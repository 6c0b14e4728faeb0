using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Marketing.Status and MarketingActivityGoods.Status under the older names.
/// </summary>
public static class MarketingStatus
{
    public const Status Disable = Status.Close;

    public const Status Enabled = Status.Display;

    /// <summary>Enabled; whether it runs now is its StartTime and EndTime.</summary>
    public const Status InProgress = Enabled;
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
