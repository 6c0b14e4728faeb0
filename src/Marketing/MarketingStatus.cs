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

    public const Status Enable = Enabled;
}

/// <summary>
/// MarketingActivityGoods.GoodType as the group solitaire names it.
/// </summary>
public static class MarketingGoodType
{
    public const QuaviNia.XTime.Shop.Enum.ShopMarketingGoodType Product = QuaviNia.XTime.Shop.Enum.ShopMarketingGoodType.Sku;
}

/// <summary>
/// ProbabilityGames.Status as the player's side names it.
/// </summary>
public static class ProbabilityGamesStatus
{
    public const Status Enable = Status.启用;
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
