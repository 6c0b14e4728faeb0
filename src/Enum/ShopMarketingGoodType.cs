namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// How a listed goods takes part in its promotion (MarketingActivityGoods.GoodType).
/// </summary>
public enum ShopMarketingGoodType
{
    /// <summary>Sold at the promotion's terms.</summary>
    Normal = 1,

    /// <summary>Reserved ahead of a launch; sold from the promotion's stock.</summary>
    Reservation = 2,

    /// <summary>A whole goods takes part (its SkuId is the goods' index, GetGoodIndex).</summary>
    Goods = 3,

    /// <summary>An add-on of an extra-buy promotion, sold at its present price with the goods bought.</summary>
    ExtraBuy = 4,

    /// <summary>One SKU takes part.</summary>
    Sku = Normal,

    /// <summary>The order's name of a SKU bought at the promotion's terms.</summary>
    Buy = Normal
}

/// <summary>
/// The ids of promotion goods rows.
/// </summary>
public static class ShopMarketingGoodTypeExtensions
{
    /// <summary>
    /// The id a promotion goods row of the kind keeps for the goods or SKU id: the id itself.
    /// </summary>
    public static Guid GetGoodIndex(this ShopMarketingGoodType goodType, Guid id) => id;
}

/// <summary>
/// MarketingActivityGoods.GoodType under the name of the shopper's side.
/// </summary>
public static class ShopMarketingGoodsType
{
    public const ShopMarketingGoodType Platform = ShopMarketingGoodType.Sku;
}
