using QuaviNia.XTime.Order.Public.Dto;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Goods.Public.Dto;

/// <summary>
/// A promotion as the shopper sees it: mapped from Marketing (Id, Name, Type... and its Config parsed into
/// MarketingConfig), or filled by hand (MarketingId, MarketingName, MarketingType, MarketingSelectionInfo),
/// with the goods it lists.
/// </summary>
public class MarketingInfoDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Tag { get; set; }

    public ShopMarketingType Type { get; set; }

    public int Status { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public ShopMarketingGoodsJoinType GoodsJoinType { get; set; }

    public string[] LevelIds { get; set; }

    public object MarketingConfig { get; set; }

    public object MarketingDiscountConfig { get; set; }

    public int FullDiscountType { get; set; }

    public int FullDiscountUnitType { get; set; }

    public Guid MarketingId { get; set; }

    public string MarketingName { get; set; }

    public ShopMarketingType MarketingType { get; set; }

    public OrderMarketingCountDto MarketingSelectionInfo { get; set; }

    public List<MarketingGoodsDetailDto> GoodsList { get; set; }
}

/// <summary>
/// A SKU a promotion lists.
/// </summary>
public class MarketingGoodsDetailDto
{
    public Guid Id { get; set; }

    public Guid MarketingId { get; set; }

    public int Type { get; set; }

    public int DiscountType { get; set; }

    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public decimal Discount { get; set; }

    public decimal PresentPrice { get; set; }

    public int Stock { get; set; }

    public bool IsDefault { get; set; }

    public int DiscountLevel { get; set; }
}
