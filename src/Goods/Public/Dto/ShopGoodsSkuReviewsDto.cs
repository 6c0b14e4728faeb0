using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Shared;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.XTime.Shop.Goods.Public.Dto;

/// <summary>
/// A page of a SKU's shown reviews, all or one tab of them.
/// </summary>
public class ShopGoodsSkuReviewsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid SkuId { get; set; }

    public ShopGoodsReviewType? ReviewType { get; set; }
}

/// <summary>
/// How many reviews each tab has, and the page.
/// </summary>
public class ShopGoodsSkuReviewsPageResponseDto
{
    public int AllCount { get; set; }

    public int BadCount { get; set; }

    public int MediumCount { get; set; }

    public int GoodCount { get; set; }

    public PagedResultDto<ShopGoodsSkuReviewsDto> ShopGoodsSkuReviews { get; set; }
}

public class ShopGoodsSkuReviewsDto
{
    public Guid Id { get; set; }

    public string UserName { get; set; }

    public int Star { get; set; }

    public string Content { get; set; }

    public string[] Images { get; set; }

    public DateTime CreateTime { get; set; }
}
