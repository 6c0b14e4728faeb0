namespace QuaviNia.XTime.Shop;

/// <summary>
/// The Config of a limited-time purchase (and of a seckill as orders read it): whether purchases are capped at
/// LimitCount, what happens over it, and the minutes an order of it stays payable (0: the default).
/// </summary>
public class ShopMarketingTimeLimitConfigDto
{
    public QuaviNia.XTime.Shop.Enum.TimeLimitExceedBuyType ExceedBuyType { get; set; }

    public bool IsPurChase { get; set; }

    public int LimitCount { get; set; }

    public int OrderExpire { get; set; }
}

/// <summary>
/// The Config of a seckill.
/// </summary>
public class ShopMarketingSeckillConfigDto
{
    public QuaviNia.XTime.Shop.Enum.TimeLimitExceedBuyType ExceedBuyType { get; set; }
}

/// <summary>
/// The Config of an Nth-item discount.
/// </summary>
public class ShopMarketingNthDiscountConfigDto
{
    public QuaviNia.XTime.Shop.Enum.ShopMarketingNthDiscountType DiscountType { get; set; }
}

/// <summary>
/// The Config of a package price: FullMuch units together cost TotalPrice.
/// </summary>
public class ShopMarketingPackagePriceConfigDto
{
    public int FullMuch { get; set; }

    public decimal TotalPrice { get; set; }
}

/// <summary>
/// The Config of a limited-time discount promotion.
/// </summary>
public class TimeLimitConfigDto
{
}

/// <summary>
/// The Config of an Nth-item discount promotion.
/// </summary>
public class NthDiscountConfigDto
{
}

/// <summary>
/// The Config of a group-buy promotion: how many paid members complete a group, and the hours to gather them.
/// </summary>
public class GroupByConfigDto
{
    public int GroupNumber { get; set; }

    public int GroupTimeLimit { get; set; }
}

/// <summary>
/// The Config of a member-discount promotion.
/// </summary>
public class ShopMarketingGroupByConfigDto
{
}

/// <summary>
/// The Config of a full-quantity discount promotion: its tiers and how they count.
/// </summary>
public class ShopMarketingFullDiscountConfigDto
{
    public List<FullDiscountConfigDto> DiscountConfigs { get; set; }

    public int FullDiscountType { get; set; }

    public int FullDiscountUnitType { get; set; }
}

/// <summary>
/// A tier of a full discount.
/// </summary>
public class FullDiscountConfigDto
{
}

/// <summary>
/// An activity landing page as shown.
/// </summary>
public class GetShopActivityPageInfoResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Name { get; set; }

    public string Thumb { get; set; }

    public string Synopsis { get; set; }

    public string Code { get; set; }

    public string Config { get; set; }

    public int Status { get; set; }

    public int Type { get; set; }

    public int Sort { get; set; }
}
