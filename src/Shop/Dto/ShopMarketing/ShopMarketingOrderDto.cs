using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;

/// <summary>
/// A running promotion with the cart lines it claims (as they are priced without it), the add-ons of an
/// extra-buy, and the lines its strategy prices.
/// </summary>
public class ShopOrderGoodsMarketingDto
{
    public Guid Id { get; set; }

    public ShopMarketingType Type { get; set; }

    public string Config { get; set; }

    public bool UseCoupon { get; set; }

    public List<OldShopOrderGoodsMarketing> OldShopOrderGoodsMarketing { get; set; } = new();

    public List<GoodSkuInfoDto> ExtraBuyGoodSku { get; set; } = new();

    public List<NewShopOrderGoodsDto> NewShopOrderGoodsDto { get; set; } = new();
}

/// <summary>
/// A cart line a promotion claims, with its list or card price and the promotion's price, stock and discount
/// for the SKU.
/// </summary>
public class OldShopOrderGoodsMarketing
{
    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public int SkuCount { get; set; }

    public decimal Price { get; set; }

    public string EquityCard { get; set; } = string.Empty;

    public decimal EquityCardPrice { get; set; }

    public decimal ActualPrice { get; set; }

    public bool UseCoupon { get; set; }

    public decimal MarketingPrice { get; set; }

    public int MarketingStock { get; set; }

    /// <summary>In tenths: 8 is 20% off.</summary>
    public decimal MarketingDiscount { get; set; }

    /// <summary>ShopMarketingDiscountType.</summary>
    public int? MarketingDiscountType { get; set; }

    /// <summary>A unit's price as a package price spreads it.</summary>
    public decimal NewPrice { get; set; }
}

/// <summary>
/// A tier of an extra-buy promotion: from which order amount which add-on level may be bought.
/// </summary>
public class ShopMarketingDiscountConfigDto
{
    public decimal ReachedDiscountOrderAmount { get; set; }

    public int DiscountLevel { get; set; }

    public int LimitCount { get; set; }
}

/// <summary>
/// The extra-buy page: the add-ons the cart's goods may be bought with.
/// </summary>
public class ShopMarketingExtraBuyPageRequestDto
{
    public List<ShopOrderGoodsSkuDto> ShopOrderGoodsSkuDto { get; set; } = new();
}

public class ShopMarketingExtraBuyPageResponseDto
{
    public Guid Id { get; set; }

    public string Config { get; set; }
}

/// <summary>
/// An extra-buy promotion with the cart lines it takes, priced as they are without it.
/// </summary>
public class ShopMarketingExtraBuyGoodsDto
{
    public Guid Id { get; set; }

    public string Config { get; set; }

    public List<OldShopMarketingExtraBuyGoods> OldShopMarketingExtraBuyGoods { get; set; } = new();
}

public class OldShopMarketingExtraBuyGoods
{
    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public int SkuCount { get; set; }

    public decimal Price { get; set; }

    public string EquityCard { get; set; }

    public decimal EquityCardPrice { get; set; }

    public decimal ActualPrice { get; set; }
}
