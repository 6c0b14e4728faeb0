using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A refund applied for at BaoFu for an after-sale case of a split payment; the admin confirms or cancels it and
/// BaoFu's callback finishes it.
/// </summary>
public class OrderPaySplitRefundApply : FullAuditedAggregateRoot<Guid>
{
    public Guid TotalOrderId { get; set; }

    public Guid AfterSaleOrderId { get; set; }

    public string RefundTradeId { get; set; }

    public string RefundOrderId { get; set; }

    public string RefundReason { get; set; }

    public decimal RefundAmount { get; set; }

    public OrderPaySplitRefundApplyStatus Status { get; set; }

    public string ErrorMsg { get; set; }
}
