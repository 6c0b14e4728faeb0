using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Goods.Admin.Dto;

/// <summary>
/// A page of a site's channel's goods; MarketingStartTime and MarketingEndTime mark the SKUs already in a
/// promotion of that period.
/// </summary>
public class GoodsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid? CategoryId { get; set; }

    public string Keyword { get; set; }

    public int? Type { get; set; }

    public int? Status { get; set; }

    public bool? IsRecommend { get; set; }

    public bool? IsGift { get; set; }

    public DateTime? MarketingStartTime { get; set; }

    public DateTime? MarketingEndTime { get; set; }
}

public class GoodsPageResponseDto
{
    public Guid GoodsId { get; set; }

    public string Thumb { get; set; }

    public string Name { get; set; }

    public int Type { get; set; }

    public decimal Price { get; set; }

    public int Status { get; set; }

    public bool IsRecommend { get; set; }

    /// <summary>
    /// Per SKU: SKUId, SKUName, MarketingPrice, Stock, and MarketingType 1 when it is in a promotion of the period.
    /// </summary>
    public List<dynamic> Specification { get; set; }
}

/// <summary>
/// A page of a site's channel's gift goods, by name.
/// </summary>
public class GoodsGiftPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Keyword { get; set; }
}

public class GoodsGiftPageResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Introduction { get; set; }

    public string Thumb { get; set; }

    public GoodsGiftType Type { get; set; }
}

/// <summary>
/// A page of the SKUs on sale of a site's channel, for choosing a promotion's goods.
/// </summary>
public class GoodsSkuPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid? CategoryId { get; set; }

    public string Keyword { get; set; }
}

public class GoodsSkuPageResponseDto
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

    public Marketing.Dto.Admin.MarketingGoodsDto GoodsInfo { get; set; }
}
