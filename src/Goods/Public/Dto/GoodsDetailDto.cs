/*
 * Carries a goods and its SKUs as plain settable properties with no logic. GoodsDetailDto holds
 * the goods-level fields and nests GoodsInfoDto for the introduction and one GoodsDetailSKUDto per
 * SKU.
 */
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Goods.Public.Dto;

/// <summary>
/// A goods on sale as the shopper sees it: its fields, introduction, pictures, member-card prices, SKUs and
/// promotion.
/// </summary>
public class GoodsDetailDto
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ShareSynopsis { get; set; }

    public int Type { get; set; }

    public string VideoUrl { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public int Stock { get; set; }

    public int MinBuy { get; set; }

    public int SalesVolume { get; set; }

    public int Status { get; set; }

    public string PurchaseButton { get; set; }

    public bool IsAllowExchangeGoods { get; set; }

    public bool IsAllowReturn { get; set; }

    public GoodsOpeningTimeType OpeningTimeType { get; set; }

    public DateTime OpeningTime { get; set; }

    public GoodsInfoDto Info { get; set; }

    /// <summary>
    /// A list of picture strings, whereas each SKU's Thumb below is a single string.
    /// </summary>
    public List<string> Thumb { get; set; }

    public List<EquityCardPriceDto> EquityCardPrice { get; set; }

    public List<GoodsDetailSKUDto> SKUList { get; set; }

    public List<MarketingInfoDto> MarketingInfo { get; set; }
}

/// <summary>
/// Joined to its goods by GoodsId, as it has no Id of its own.
/// </summary>
public class GoodsInfoDto
{
    public Guid GoodsId { get; set; }

    public string Content { get; set; }

    public GoodsInfoConfigDto Config { get; set; }
}

/// <summary>
/// Carries a subset of the fields GoodsSKUManager.UpdateAsync sets: bar code, cost and original
/// price, type, status and delivery template are left out.
/// </summary>
public class GoodsDetailSKUDto
{
    public Guid Id { get; set; }

    public Guid GoodsId { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public int Stock { get; set; }

    public int MinBuy { get; set; }

    public string Thumb { get; set; }

    public string Images { get; set; }

    public int Sort { get; set; }

    public bool IsDefault { get; set; }

    /// <summary>
    /// A typed list here, while GoodsSKU stores EquityCardPrice as one string.
    /// </summary>
    public List<EquityCardPriceDto> EquityCardPrice { get; set; }
}
