using QuaviNia.XTime.Enum;
using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopOrderGoodsReviews;

/// <summary>
/// A review of an item of my order: the stars, words, pictures or video, and whether it is anonymous or hidden.
/// </summary>
public class CreateShopOrderGoodsReviewsRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid OrderId { get; set; }

    public Guid OrderGoodsId { get; set; }

    public string Message { get; set; }

    public List<string> Images { get; set; }

    public string Video { get; set; }

    public int Star { get; set; }

    public bool IsAnonymous { get; set; }

    public bool IsHidden { get; set; }
}

public class CreateShopOrderGoodsReviewsResponseDto
{
    public bool Result { get; set; }
}

public class ShopOrderGoodsReviewsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }
}

/// <summary>
/// A review as its writer sees it.
/// </summary>
public class ShopOrderGoodsReviewsPageResponseDto
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    public Guid ShopOrderGoodsId { get; set; }

    public string GoodsName { get; set; }

    public string SKUName { get; set; }

    public string SKUThumb { get; set; }

    public int Star { get; set; }

    public string Content { get; set; }

    public string Images { get; set; }

    public string Video { get; set; }

    public bool IsAnonymous { get; set; }

    public bool IsHidden { get; set; }

    public string BusinessReplyMessage { get; set; }

    public DateTime CreateTime { get; set; }
}

public class ShopOrderGoodsReviewsResponseDto : ShopOrderGoodsReviewsPageResponseDto
{
    public string Specifications { get; set; }

    public Status Status { get; set; }
}

/// <summary>
/// What to change of my review; what is left out stays.
/// </summary>
public class ChangeShopOrderGoodsReviewsRequestDto
{
    public bool? IsAnonymous { get; set; }

    public bool? IsHidden { get; set; }

    public Status? Status { get; set; }
}

public class ChangeShopOrderGoodsReviewsResponseDto
{
    public bool Result { get; set; }
}

public class ShopOrderGoodsNotReviewsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }
}

/// <summary>
/// A bought item waiting for my review.
/// </summary>
public class ShopOrderGoodsNotReviewsPageResponseDto
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SKUId { get; set; }

    public string SKUName { get; set; }

    public string SKUThumb { get; set; }

    public string Specifications { get; set; }

    public int Count { get; set; }

    public decimal ActualPrice { get; set; }
}
