using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Goods.Admin.Dto;

/// <summary>
/// A goods' fields, SKUs, stock and purchase limits, distribution, delivery, gifts and introduction.
/// </summary>
public abstract class GoodsRequestDto
{
    public GoodsBasicInfoDto GoodsBasicInfo { get; set; }

    /// <summary>
    /// On create, none makes one default SKU from the goods' own price and stock.
    /// </summary>
    public List<GoodsSkuCreateUpdateDto> GoodsSkus { get; set; }

    public StockAndPurchaseLimitsDto StockAndPurchaseLimits { get; set; }

    public DistributionConfigDto DistributionConfig { get; set; }

    public DeliveryConfigDto DeliveryConfigs { get; set; }

    public List<Guid> Gifts { get; set; }

    /// <summary>
    /// The introduction, HTML.
    /// </summary>
    public string GoodsInfoIntroduce { get; set; }
}

/// <summary>
/// A new goods of a site's channel.
/// </summary>
public class GoodsCreateRequestDto : GoodsRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }
}

/// <summary>
/// The new state of a goods; SKUs without SkuId are added, the others changed, and DeleteSkuId removed.
/// </summary>
public class GoodsUpdateRequestDto : GoodsRequestDto
{
    public List<Guid> DeleteSkuId { get; set; }
}

public class GoodsBasicInfoDto
{
    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ShareSynopsis { get; set; }

    public int Type { get; set; }

    public List<string> Thumbs { get; set; }

    public string VideoUrl { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal CostPrice { get; set; }

    public int Stock { get; set; }

    /// <summary>
    /// GoodsStatus.
    /// </summary>
    public int Status { get; set; }

    public GoodsOpeningTimeType OpeningTimeType { get; set; }

    public DateTime? OpeningTime { get; set; }

    public bool IsGift { get; set; }

    public string PurchaseButton { get; set; }

    public bool IsRecommend { get; set; }

    public bool IsAllowExchangeGoods { get; set; }

    public bool IsAllowReturn { get; set; }

    public bool IsAutoRefund { get; set; }

    public List<EquityCardPriceDto> EquityCardPrice { get; set; }

    public Guid SupplierId { get; set; }

    public long ItemId { get; set; }

    public string LMItemId { get; set; }

    public List<Guid> CategoryIds { get; set; }

    public List<string> TagNames { get; set; }
}

public class GoodsSkuCreateUpdateDto
{
    /// <summary>
    /// The SKU to change; none adds a SKU.
    /// </summary>
    public Guid? SkuId { get; set; }

    public string Title { get; set; }

    public string Name { get; set; }

    public string BarCode { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal CostPrice { get; set; }

    public int Stock { get; set; }

    public string Thumb { get; set; }

    public string Images { get; set; }

    public int Sort { get; set; }

    public bool IsDefaults { get; set; }

    public List<EquityCardPriceDto> EquityCardPrice { get; set; }

    public long LMSkuId { get; set; }
}
