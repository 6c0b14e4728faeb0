using System.ComponentModel.DataAnnotations.Schema;
using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A shopper's review of a bought item: what was bought, the stars, words and pictures, whether it is shown
/// (NotShow until the shop lets it be, Normal then), and the shop's reply.
/// </summary>
public class OrderGoodsReviews : AggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid TotalOrderId { get; set; }

    public Guid OrderId { get; set; }

    public Guid ShopOrderGoodsId { get; set; }

    public Guid UserID { get; set; }

    public string UserName { get; set; }

    public string Avatar { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsCode { get; set; }

    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string SKUCode { get; set; }

    public string SKUName { get; set; }

    public string Title { get; set; }

    public string SKUThumb { get; set; }

    public string Specifications { get; set; }

    public bool IsAnonymous { get; set; }

    /// <summary>
    /// 1 to 5.
    /// </summary>
    public int Star { get; set; }

    public string Content { get; set; }

    /// <summary>The review's words as the order code names them.</summary>
    [NotMapped]
    public string Message { get => Content; set => Content = value; }

    /// <summary>
    /// The pictures, comma-separated.
    /// </summary>
    public string Images { get; set; }

    public string Video { get; set; }

    public Status Status { get; set; }

    public bool IsHidden { get; set; }

    public string BusinessReplyMessage { get; set; }

    public DateTime CreateTime { get; set; }
}
