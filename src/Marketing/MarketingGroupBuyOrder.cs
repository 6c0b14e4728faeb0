/*
 * Records which shopper, goods and SKU joined a group buy through which total order, and whether
 * that order is paid.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A member's order in a group buy.
/// </summary>
public class MarketingGroupBuyOrder : FullAuditedAggregateRoot<Guid>
{
    public Guid GroupBuyId { get; set; }

    public Guid TotalOrderId { get; set; }

    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public Guid UserId { get; set; }

    /// <summary>
    /// Marketing_Activity.ShopMarketingGroupBuyOrderPaymentComplete names the paid value of this
    /// status.
    /// </summary>
    public PaymentStatus PaymentStatus { get; set; }
}
