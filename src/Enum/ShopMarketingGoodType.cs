namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// How a listed goods takes part in its promotion (MarketingActivityGoods.GoodType).
/// </summary>
public enum ShopMarketingGoodType
{
    /// <summary>Sold at the promotion's terms.</summary>
    Normal = 1,

    /// <summary>Reserved ahead of a launch; sold from the promotion's stock.</summary>
    Reservation = 2
}
