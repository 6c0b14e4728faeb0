using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Goods.Public.Dto;

/// <summary>
/// A goods of the shop's list, with sales real and virtual, member-card prices and its promotion's terms.
/// </summary>
public class GoodsPageResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public decimal Price { get; set; }

    public int SalesVolume { get; set; }

    public List<EquityCardPriceDto> EquityCardPrice { get; set; }

    public object MarketingConfig { get; set; }

    public object MarketingDiscountConfig { get; set; }

    public int FullDiscountType { get; set; }

    public int FullDiscountUnitType { get; set; }
}

/// <summary>
/// A goods of the shop's list with its promotion's type and Config JSON.
/// </summary>
public class ShopGoodsPageResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public decimal Price { get; set; }

    public int SalesVolume { get; set; }

    public List<EquityCardPriceDto> EquityCardPriceList { get; set; }

    public ShopMarketingType MarketingType { get; set; }

    public string Config { get; set; }
}
