using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The refund of an after-sale case: the payment service's refund order, the trade it pays back, how much, and
/// where it stands.
/// </summary>
public class AfterSalesOrderRefund : FullAuditedAggregateRoot<Guid>
{
    public Guid AfterSalesOrderId { get; set; }

    public string AfterSalesOrderNo { get; set; }

    public string RefundNo { get; set; }

    public string RefundOrderId { get; set; }

    public string RefundReason { get; set; }

    public string TradeNo { get; set; }

    public string TotalNo { get; set; }

    public decimal RefundMoney { get; set; }

    public RefundStatus RefundStatus { get; set; }

    public string Remark { get; set; }
}
