using QuaviNia.XTime.Enum;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A page of promotions of a type (None: all), by title and statuses; group buys, and any list with GetAll, come whole.
/// </summary>
public class ShopMarketingPageRequestDto
{
    public ShopMarketingType ConditionType { get; set; }

    public ShopMarketingType Type { get; set; }

    public string Title { get; set; }

    public List<Status> Status { get; set; }

    public bool GetAll { get; set; }

    public int SkipCount { get; set; }

    public int MaxResultCount { get; set; } = 10;
}

/// <summary>
/// A promotion of the page, with the stock of its SKUs and, for member prices, the levels it is for.
/// </summary>
public record ShopMarketingPageResponseDto(Guid Id, Guid AppId, ShopMarketingType Type, ShopMarketingType ConditionType, string Title, Status Status,
    DateTime CreationTime, DateTime StartTime, DateTime EndTime, decimal TotalStock)
{
    public string LevelName { get; set; }
}

/// <summary>
/// A promotion's terms; MarketingGoodsSku lists the goods or SKUs that take part, with a purchase limit each.
/// </summary>
public class ShopMarketingCreateDto
{
    public Guid AppId { get; set; }

    public string Title { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public ShopMarketingType Type { get; set; }

    public int DiscountType { get; set; }

    public ShopMarketingGoodsJoinType GoodsJoinType { get; set; }

    public bool ShowOriginGoodsPrice { get; set; }

    public List<string> SiteIds { get; set; }

    public bool ShowOrderPromotionTip { get; set; }

    public string Config { get; set; }

    public List<(ShopMarketingGoodType goodType, Guid putGoodId, Guid skuId, int goodsLimitNum)> MarketingGoodsSku { get; set; }

    /// <summary>
    /// The older admin's form (CreateAsync, UpdateMarketingAsync): the site and channel, the member levels it is for,
    /// the SKUs at their promotion terms (GoodsList) and a full-reduction's qualifying SKUs (ReachStanderGoodsList).
    /// </summary>
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid? marketingSessionId { get; set; }

    public string ImgUrl { get; set; }

    public string Tag { get; set; }

    public int OrderExpire { get; set; }

    public string Introduce { get; set; }

    public List<Guid> LevelIds { get; set; } = new List<Guid>();

    public bool UseCoupon { get; set; }

    public bool UseReduction { get; set; }

    public bool UseRedeemPoints { get; set; }

    public bool IsRecommend { get; set; }

    public List<ShopMarketingActivityGoodsDto> GoodsList { get; set; }

    public List<ShopMarketingActivityGoodsDto> ReachStanderGoodsList { get; set; }
}

/// <summary>
/// A SKU of a promotion at its terms: present price or discount (DiscountType, ShopMarketingDiscountType), stock.
/// </summary>
public class ShopMarketingActivityGoodsDto
{
    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public ShopMarketingGoodType GoodType { get; set; }

    public int DiscountType { get; set; }

    public decimal Discount { get; set; }

    public decimal ReduceMoney { get; set; }

    public decimal PresentPrice { get; set; }

    public int Stock { get; set; }

    public string HtmlUrl { get; set; }

    public int Sort { get; set; }

    public int DiscountLevel { get; set; }
}

/// <summary>
/// A promotion's new terms and status.
/// </summary>
public class ShopMarketingUpdateDto : ShopMarketingCreateDto
{
    public Status Status { get; set; }
}

public record ShopMarketingDetailDto
{
    public bool Result { get; set; }

    public ShopMarketingCreateDto Marketing { get; set; }
}

public record ShopMarketingCreateUpdateResponseDto
{
    public bool Result { get; set; }

    public string Message { get; set; }
}

public class ShopMarketingStatusUpdateDto
{
    public Status Status { get; set; }
}

/// <summary>
/// A promotion's paid orders: how many, by how many buyers, for how much.
/// </summary>
public class GetMarketingDataResponseDto
{
    public Guid Id { get; set; }

    public int TotalUser { get; set; }

    public int TotalOrder { get; set; }

    public decimal TotalOrderMoney { get; set; }
}

/// <summary>
/// A promotion config template of an app.
/// </summary>
public class ShopMarketingConfigCreateDto
{
    public Guid AppId { get; set; }

    public ShopMarketingType Type { get; set; }

    public string Title { get; set; }

    public string Config { get; set; }
}

/// <summary>
/// A template's new title and config, with the promotions made from it to save too.
/// </summary>
public class ShopMarketingConfigUpdateDto
{
    public string Title { get; set; }

    public string Config { get; set; }

    public Status Status { get; set; }

    public List<Marketing> UpdateMarketings { get; set; } = new List<Marketing>();
}

public class ShopMarketingConfigCreateUpdateResponseDto
{
    public bool Result { get; set; }

    public string Message { get; set; }
}

public class ShopMarketingConfigPageRequestDto
{
    public ShopMarketingType ConditionType { get; set; }

    public string Title { get; set; }

    public List<Status> Status { get; set; } = new List<Status>();

    public int SkipCount { get; set; }

    public int MaxResultCount { get; set; } = 10;
}

/// <summary>
/// A template of the page with the promotions made from it.
/// </summary>
public record ShopMarketingConfigPageResponseDto(Guid Id, Guid AppId, ShopMarketingType Type, string Title, Status Status, DateTime CreationTime,
    List<Marketing> Marketings, string Config);

public class ShopMarketingConfigDetailDto
{
    public Guid Id { get; set; }

    public Guid AppId { get; set; }

    public ShopMarketingType Type { get; set; }

    public string Title { get; set; }

    public Status Status { get; set; }

    public string Config { get; set; }

    public DateTime CreationTime { get; set; }
}

/// <summary>
/// SKUs of a shop a promotion may take, with member-level filters (older model).
/// </summary>
public class MarketingGoodsPageRequestDto
{
    public Guid Id { get; set; }

    public Guid ShopId { get; set; }

    public ShopMarketingType Type { get; set; }

    public string Search { get; set; }

    /// <summary>
    /// Member level ids, comma-separated.
    /// </summary>
    public string DiscountLevelId { get; set; }
}

public class MarketingGoodsSkuPageResponseDto
{
    public Guid SkuId { get; set; }

    public string Title { get; set; }

    public string Name { get; set; }

    public decimal CostPrice { get; set; }

    public string Images { get; set; }

    public string Thumb { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal Price { get; set; }

    public string Specifications { get; set; }

    public int Stock { get; set; }

    public MarketingGoodsDto GoodsInfo { get; set; }

    public MarketingDto MarketingInfo { get; set; }
}

/// <summary>
/// The promotion a SKU of the older model's list is in.
/// </summary>
public class MarketingDto
{
    public Guid MarketingId { get; set; }

    public string Title { get; set; }

    public ShopMarketingType Type { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public string Introduce { get; set; }
}

/// <summary>
/// A goods' price for a member level.
/// </summary>
public class DiscountLevelPriceDto
{
    public int DiscountLevel { get; set; }

    public decimal Price { get; set; }
}
