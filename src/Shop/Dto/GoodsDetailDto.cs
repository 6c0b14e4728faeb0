/*
 * Groups nested shapes for one goods. The basic part and each SKU entry both carry their own
 * price, cost price, market price and stock, so goods-level and SKU-level values sit side by side
 * and nothing here keeps them in step. Categories come as small objects holding only an id, while
 * gifts come as bare ids.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;

namespace QuaviNia.XTime.Shop.Shop.Dto;

/// <summary>
/// A goods as its edit form shows it: its fields, SKUs, stock and purchase limits, delivery and gifts.
/// </summary>
public class GoodsDetailDto
{
    public GoodsBasicDetailInfoDto GoodsBasicInfo { get; set; }

    public List<GoodsSKUUpdateDto> GoodsSkus { get; set; }

    public StockAndPurchaseLimitsDto StockAndPurchaseLimits { get; set; }

    public DeliveryConfigDto DeliveryConfigs { get; set; }

    /// <summary>
    /// Gifts are given by id only; the gift goods themselves are not carried.
    /// </summary>
    public List<Guid> Gifts { get; set; }
}

public class GoodsBasicDetailInfoDto
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ShareSynopsis { get; set; }

    /// <summary>
    /// Type and Status are plain integers here, while OpeningTimeType is an enum.
    /// </summary>
    public int Type { get; set; }

    /// <summary>
    /// Thumbs is a list of image strings, while a SKU's Images is a single string.
    /// </summary>
    public List<string> Thumbs { get; set; }

    public string VideoUrl { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal CostPrice { get; set; }

    public int Stock { get; set; }

    public int Status { get; set; }

    public GoodsOpeningTimeType OpeningTimeType { get; set; }

    /// <summary>
    /// OpeningTime is not nullable, so when unset it holds DateTime's default value rather than no
    /// value.
    /// </summary>
    public DateTime OpeningTime { get; set; }

    public bool IsGift { get; set; }

    public string PurchaseButton { get; set; }

    public bool IsRecommend { get; set; }

    public bool IsAllowExchangeGoods { get; set; }

    public bool IsAllowReturn { get; set; }

    public bool IsAutoRefund { get; set; }

    public Guid SupplierId { get; set; }

    public List<string> TagNames { get; set; }

    /// <summary>
    /// CategoryIds holds CategoryDto objects that carry only an Id.
    /// </summary>
    public List<CategoryDto> CategoryIds { get; set; }
}

public class CategoryDto
{
    public Guid Id { get; set; }
}

public class GoodsSKUUpdateDto
{
    public Guid SkuId { get; set; }

    public string Code { get; set; }

    public string BarCode { get; set; }

    public string Name { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public decimal CostPrice { get; set; }

    public decimal MarketPrice { get; set; }

    /// <summary>
    /// One string for all of a SKU's images, unlike the goods-level Thumbs list.
    /// </summary>
    public string Images { get; set; }

    public int Stock { get; set; }

    public int Sort { get; set; }
}
