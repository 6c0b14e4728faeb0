namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// The Config of a limited-time purchase.
/// </summary>
public class ShopMarketingTimeLimitConfigDto
{
    public QuaviNia.XTime.Shop.Enum.TimeLimitExceedBuyType ExceedBuyType { get; set; }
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
/// The Config of a package price.
/// </summary>
public class ShopMarketingPackagePriceConfigDto
{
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
/// The Config of a group-buy promotion.
/// </summary>
public class GroupByConfigDto
{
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
