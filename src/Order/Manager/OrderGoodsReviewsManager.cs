/*
 * Builds OrderGoodsReviews rows from a bought item's details and the reviewer's input, and changes
 * a review's anonymity, hidden flag, display status and shop reply in memory. Each update method
 * sets one field with no checks, and the caller saves the review through the repository.
 */
using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes and changes reviews of bought items; the caller saves them through IOrderGoodsReviewsRepository. A new
/// review is not shown until the shop lets it be.
/// </summary>
public class OrderGoodsReviewsManager : DomainService
{
    /// <summary>
    /// Status always starts as Status.NotShow whatever the caller passes, while IsHidden comes from
    /// the caller, so the two are separate flags. CreateTime uses local DateTime.Now rather than
    /// UTC, and orderGoodsId is stored as ShopOrderGoodsId.
    /// </summary>
    public Task<OrderGoodsReviews> CreateAsync(string siteCode, string channelCode, Guid totalOrderId, Guid orderId, Guid orderGoodsId, string message,
        string images, string video, int star, bool isAnonymous, bool isHidden, Guid userId, string userName, string avatar, Guid goodsId, string goodsCode,
        string goodsName, Guid skuId, string skuCode, string skuName, string title, string skuThumb, string specifications) =>
        Task.FromResult(new OrderGoodsReviews
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            TotalOrderId = totalOrderId,
            OrderId = orderId,
            ShopOrderGoodsId = orderGoodsId,
            Message = message,
            Images = images,
            Video = video,
            Star = star,
            IsAnonymous = isAnonymous,
            IsHidden = isHidden,
            UserID = userId,
            UserName = userName,
            Avatar = avatar,
            GoodsId = goodsId,
            GoodsCode = goodsCode,
            GoodsName = goodsName,
            SkuId = skuId,
            SKUCode = skuCode,
            SKUName = skuName,
            Title = title,
            SKUThumb = skuThumb,
            Specifications = specifications,
            Status = Status.NotShow,
            CreateTime = DateTime.Now
        });

    public Task UpdateIsAnonymous(OrderGoodsReviews review, bool isAnonymous)
    {
        review.IsAnonymous = isAnonymous;
        return Task.CompletedTask;
    }

    public Task UpdateIsHidden(OrderGoodsReviews review, bool isHidden)
    {
        review.IsHidden = isHidden;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Any Status may replace any other, and this is the only method here that changes Status after
    /// creation.
    /// </summary>
    public Task UpdateStatus(OrderGoodsReviews review, Status status)
    {
        review.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces any earlier reply rather than adding to it.
    /// </summary>
    public Task UpdateBusinessReplyMessage(OrderGoodsReviews review, string businessReplyMessage)
    {
        review.BusinessReplyMessage = businessReplyMessage;
        return Task.CompletedTask;
    }
}
