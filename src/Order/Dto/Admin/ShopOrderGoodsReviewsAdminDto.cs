using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Shop.Order.Dto.Admin;

/// <summary>
/// An item of an order with its review, for the shop.
/// </summary>
public class ShopOrderGoodsReviewsResponseDto
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SKUId { get; set; }

    public string SKUName { get; set; }

    public string SKUThumb { get; set; }

    public int Count { get; set; }

    public ShopOrderGoodsReviewsDto ShopOrderGoodsReviews { get; set; }
}

public class ShopOrderGoodsReviewsDto
{
    public Guid Id { get; set; }

    public string UserName { get; set; }

    public string Avatar { get; set; }

    public int Star { get; set; }

    public string Content { get; set; }

    public string Images { get; set; }

    public string Video { get; set; }

    public bool IsAnonymous { get; set; }

    public Status Status { get; set; }

    public string BusinessReplyMessage { get; set; }

    public DateTime CreateTime { get; set; }
}

/// <summary>
/// The shop's reply to a review (once), and whether it is shown.
/// </summary>
public class UpdateShopOrderGoodsReviewsRequestDto
{
    public string BusinessReplyMessage { get; set; }

    public Status? Status { get; set; }
}

public class UpdateShopOrderGoodsReviewsResponseDto
{
    public bool Result { get; set; }
}
