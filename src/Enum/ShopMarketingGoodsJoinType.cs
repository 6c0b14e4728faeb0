namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Which goods take part in a promotion (Marketing.GoodsJoinType).
/// </summary>
public enum ShopMarketingGoodsJoinType
{
    /// <summary>Every goods.</summary>
    ShopGoodsAll = 1,

    /// <summary>The goods the promotion lists (MarketingActivityGoods).</summary>
    ShopGoodsPart = 2,

    /// <summary>A new-goods launch; it wins over every other promotion of a SKU.</summary>
    Newstore = 3,

    All = ShopGoodsAll,

    AllGoods = ShopGoodsAll,

    Partial = ShopGoodsPart,

    Part = ShopGoodsPart,

    Goods = ShopGoodsPart,

    part = ShopGoodsPart,

    all = ShopGoodsAll,

    活动商品选择 = ShopGoodsPart,

    全部商品参加 = ShopGoodsAll
}
