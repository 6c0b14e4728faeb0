using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Order.Dto.Admin;

/// <summary>
/// Which after-sale cases of a site and channel the admin list shows: a search, a creation time range, state, kind
/// and tab.
/// </summary>
public class AfterSalesOrderPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    /// <summary>Searched in the case and total order numbers, the reason, the note, and the goods' name and title.</summary>
    public string Keyword { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public AfterSaleStatus? AfterSaleStatus { get; set; }

    public AfterSaleType? AfterSaleType { get; set; }

    public AdminAfterSaleOrderStatus AdminAfterSaleOrderStatus { get; set; }
}

/// <summary>
/// An after-sale case in the admin list: the case, its item, its steps newest first, the exchange address, and
/// whether the item is a mall (LinkedMall) goods.
/// </summary>
public class AfterSalesOrderPageResponseDto
{
    public Guid Id { get; set; }

    public string No { get; set; }

    public Guid TotalOrderId { get; set; }

    public string TotalNo { get; set; }

    public Guid OrderId { get; set; }

    public string OrderNo { get; set; }

    public Guid ShopOrderGoodsId { get; set; }

    public AfterSaleType AfterSaleType { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public AfterSaleGoodsStatus AfterSaleGoodsStatus { get; set; }

    public RefundStatus RefundStatus { get; set; }

    public decimal RefundMoney { get; set; }

    public int SkuCount { get; set; }

    public string AfterSaleReason { get; set; }

    public string Message { get; set; }

    /// <summary>The proof images, ','-separated.</summary>
    public string Images { get; set; }

    public OperatorType OperatorType { get; set; }

    public DateTime CreateTime { get; set; }

    public DateTime? FinishTime { get; set; }

    public bool IsLMGoods { get; set; }

    public AfterSalesOrderGood AfterSalesOrderGood { get; set; }

    public List<AfterSalesOrderRecords> AfterSalesOrderRecords { get; set; } = new();

    public ShopOrderAddress UserAfterSaleOrderAddress { get; set; }
}

/// <summary>
/// An after-sale case in full for the admin: as in the list, plus where goods go back to and its refund.
/// </summary>
public class AfterSalesOrderResponseDto : AfterSalesOrderPageResponseDto
{
    public SupplierResponseDto SupplierAddress { get; set; }

    public AfterSalesOrderRefund AfterSalesOrderRefund { get; set; }
}

/// <summary>
/// The bought item of an after-sale case, as the shop's views show it.
/// </summary>
public class AfterSalesOrderGood : QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderGood
{
}

/// <summary>
/// A step of an after-sale case, as the shop's views show it.
/// </summary>
public class AfterSalesOrderRecords : QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderRecords
{
}

/// <summary>
/// Where returned goods are sent, as the shop's views show it.
/// </summary>
public class SupplierResponseDto : QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder.SupplierResponseDto
{
}

/// <summary>
/// An order or exchange address, as the shop's views show it.
/// </summary>
public class ShopOrderAddress : QuaviNia.XTime.Shop.Shop.Dto.ShopOrderAddress
{
}

/// <summary>
/// The refund of an after-sale case: the payment service's refund order, the trade it pays back, how much, and where
/// it stands.
/// </summary>
public class AfterSalesOrderRefund
{
    public Guid Id { get; set; }

    public string RefundNo { get; set; }

    public string RefundOrderId { get; set; }

    public string RefundReason { get; set; }

    public string TradeNo { get; set; }

    public string TotalNo { get; set; }

    public decimal RefundMoney { get; set; }

    public RefundStatus RefundStatus { get; set; }

    public string Remark { get; set; }
}

/// <summary>
/// The admin's move of an after-sale case from the order detail, with the BaoFu refund to confirm or to cancel.
/// </summary>
public class OrderAfterSaleStatusChangeRequestDto
{
    public AfterSaleStatusChangeRequestDto AfterSaleStatusChangeRequestDto { get; set; }

    public QuaviNia.BaoFu.Payment.Dtos.RealTimeIndependentAccountRefundConfirmRequestDto RefundConfirmRequestDto { get; set; }

    public QuaviNia.BaoFu.Payment.Dtos.RealTimeIndependentAccountRefundCancelRequestDto RefundCancelRequestDto { get; set; }
}

/// <summary>
/// The answer to WeChat's refund notice, in its JSON name: SUCCESS or FAIL.
/// </summary>
public class RefundCallbackResponseDto
{
    public string code { get; set; }
}

/// <summary>
/// A parcel to track, as the shop's views ask for it.
/// </summary>
public class GetLogisticRequestDto : QuaviNia.XTime.Shop.Shop.Dto.Logistic.GetLogisticRequestDto
{
}

/// <summary>
/// The tracking service's answer, as the shop's views read it.
/// </summary>
public class GetLogisticResponseDto : QuaviNia.XTime.Shop.Shop.Dto.Logistic.GetLogisticResponseDto
{
}
