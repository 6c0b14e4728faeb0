using QuaviNia.XTime.Shop.Domain.Shared.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A shopper's review of a bought SKU.
/// </summary>
public class OrderGoodsReviews : AggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid SkuId { get; set; }

    public Guid UserID { get; set; }

    public Guid TotalOrderId { get; set; }

    public Guid ShopOrderGoodsId { get; set; }

    public string UserName { get; set; }

    public bool IsAnonymous { get; set; }

    /// <summary>
    /// 1 to 5.
    /// </summary>
    public int Star { get; set; }

    public string Content { get; set; }

    /// <summary>
    /// The pictures, comma-separated.
    /// </summary>
    public string Images { get; set; }

    public GoodsReviewsStatus Status { get; set; }

    public bool IsHidden { get; set; }

    public DateTime CreateTime { get; set; }
}
