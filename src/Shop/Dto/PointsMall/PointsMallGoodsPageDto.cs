using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Shop.Dto.PointsMall;

/// <summary>
/// A page of the goods live points-mall activities offer in a site's channel, by category, keyword and points range.
/// </summary>
public class GetPointsMallGoodsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    /// <summary>
    /// None or empty means every category of the channel.
    /// </summary>
    public Guid? CategoryId { get; set; }

    public string Keyword { get; set; }

    /// <summary>
    /// The points range applies only when both ends are given.
    /// </summary>
    public int? StartPoints { get; set; }

    public int? EndPoints { get; set; }
}

/// <summary>
/// An activity goods with stock left, its price in points and money, and its SKU.
/// </summary>
public class GetPointsMallGoodsPageResponseDto
{
    public Guid ActivityId { get; set; }

    public Guid ActivityGoodsId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    /// <summary>
    /// How many have been exchanged: released minus remaining.
    /// </summary>
    public int ExchangeCount { get; set; }

    public decimal Money { get; set; }

    public int Points { get; set; }

    public Guid SkuId { get; set; }

    public string SkuName { get; set; }

    public string SkuThumb { get; set; }

    public string SkuTitle { get; set; }

    public string Specifications { get; set; }
}
