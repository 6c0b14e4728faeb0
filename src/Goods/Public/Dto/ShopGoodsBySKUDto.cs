namespace QuaviNia.XTime.Shop.Goods.Public.Dto;

/// <summary>
/// One SKU (Id, with Number of it) or several (SkuIds).
/// </summary>
public class ShopGoodsBySKURequestDto
{
    public Guid Id { get; set; }

    public int Number { get; set; }

    public List<Guid> SkuIds { get; set; } = new List<Guid>();
}

/// <summary>
/// One SKU with its goods and promotions (GoodsInfo, SKUInfo, MarketingInfo), or several (SKUGoods).
/// </summary>
public class ShopGoodsBySKUResponseDto
{
    public ShopGoodsListDto GoodsInfo { get; set; }

    public GoodsDetailSKUDto SKUInfo { get; set; }

    public List<MarketingInfoDto> MarketingInfo { get; set; }

    public List<SKUGoods> SKUGoods { get; set; }
}

public class ShopGoodsListDto
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int Type { get; set; }

    public string Thumb { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public int MinBuy { get; set; }

    public int SalesVolume { get; set; }
}

/// <summary>
/// A SKU for the cart: its goods, itself, the promotion it is sold under, and how many of it the shopper has
/// bought under a purchase-limited promotion.
/// </summary>
public class SKUGoods
{
    public Guid SKUId { get; set; }

    public GoodsInfo GoodsInfo { get; set; }

    public GoodsSKUInfo GoodsSKUInfo { get; set; }

    public MarketingInfoDto MarketingInfo { get; set; }

    public int BuyCount { get; set; }
}

public class GoodsInfo
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int Type { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public int MinBuy { get; set; }

    public int Status { get; set; }

    public Enum.ReduceStockType ReduceStockType { get; set; }

    public bool IsAllowExchangeGoods { get; set; }

    public bool IsAllowReturn { get; set; }

    public List<string> Thumb { get; set; }

    public List<EquityCardPriceDto> EquityCardPrice { get; set; }

    public GoodsInfoConfigDto Config { get; set; }
}

public class GoodsSKUInfo
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public int Stock { get; set; }

    public string Thumb { get; set; }

    public List<EquityCardPriceDto> EquityCardPrice { get; set; }
}
