using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A SKU bought in an order: how many, by whom, under which promotion.
/// </summary>
public class OrderGoods : FullAuditedAggregateRoot<Guid>
{
    public Guid OrderId { get; set; }

    public Guid UserId { get; set; }

    public Guid GoodsId { get; set; }

    public Guid SKUId { get; set; }

    public Guid MarketingId { get; set; }

    public int Count { get; set; }

    /// <summary>
    /// What was paid for the line.
    /// </summary>
    public decimal ActualPrice { get; set; }

    /// <summary>
    /// The order's state; 1 is awaiting payment.
    /// </summary>
    public int OrderStatus { get; set; }
}
