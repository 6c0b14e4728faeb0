using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder;

/// <summary>
/// My application for an after-sale case on a bought item: its kind, how many, the goods' state, the reason and
/// proof, the refund asked for, and for an exchange the address to send the new goods to.
/// </summary>
public class CreateShopAfterSalesOrderRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid OrderId { get; set; }

    public Guid OrderGoodsId { get; set; }

    public Guid SkuId { get; set; }

    public int SkuCount { get; set; }

    public AfterSaleType AfterSaleType { get; set; }

    public AfterSaleGoodsStatus AfterSaleGoodsStatus { get; set; }

    /// <summary>The reason's id from GetAfterSalesReasonAsync (the mall's own id for mall goods).</summary>
    public long ReasonTextId { get; set; }

    public string AfterSaleReason { get; set; }

    public string Message { get; set; }

    public List<string> Images { get; set; }

    public decimal RefundMoney { get; set; }

    public Guid UserAddressesId { get; set; }
}

/// <summary>
/// My application for an after-sale case, in the wrapper the newer endpoint takes.
/// </summary>
public class ShopCreateAfterSalesOrderRequestDto
{
    public CreateShopAfterSalesOrderRequestDto AfterSalesOrderRequestDto { get; set; }
}

public class CreateShopAfterSalesOrderResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A bought item and how many of it to refund.
/// </summary>
public class OrderGoodRefundMoneyRequestDto
{
    public Guid OrderId { get; set; }

    public Guid OrderGoodsId { get; set; }

    public Guid SkuId { get; set; }

    public int SkuCount { get; set; }
}

public class OrderGoodRefundMoneyResponseDto
{
    public decimal RefundMoney { get; set; }
}

/// <summary>
/// A page of my after-sale cases on a site and channel, by tab.
/// </summary>
public class AfterSalesOrderPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public AfterSaleOrderListStatus AfterSaleOrderListStatus { get; set; }
}

/// <summary>
/// One of my after-sale cases: the case, its item and its steps newest first.
/// </summary>
public class AfterSalesOrderPageResponseDto
{
    public Guid Id { get; set; }

    public string No { get; set; }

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

    public DateTime CreateTime { get; set; }

    public DateTime? FinishTime { get; set; }

    public AfterSalesOrderGood AfterSalesOrderGood { get; set; }

    public List<AfterSalesOrderRecords> AfterSalesOrderRecords { get; set; } = new();
}

/// <summary>
/// One of my after-sale cases in full: as in the list, plus where to send goods back and, for an exchange, where
/// the new goods go.
/// </summary>
public class AfterSalesOrderResponseDto : AfterSalesOrderPageResponseDto
{
    public SupplierResponseDto SupplierAddress { get; set; }

    public ShopOrderAddress UserAfterSaleOrderAddress { get; set; }
}

/// <summary>
/// The bought item an after-sale case is about.
/// </summary>
public class AfterSalesOrderGood
{
    public Guid Id { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SKUId { get; set; }

    public string SKUName { get; set; }

    public string SKUThumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public bool IsGift { get; set; }

    public int Count { get; set; }

    public decimal ActualPrice { get; set; }

    public int UsedPoints { get; set; }
}

/// <summary>
/// A step of an after-sale case as its negotiation history shows it, with the tracking of the parcel it sent.
/// </summary>
public class AfterSalesOrderRecords
{
    public Guid Id { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public string NegotiationHistory { get; set; }

    public OperatorType OperatorType { get; set; }

    public string OperatorName { get; set; }

    public string LogisticsName { get; set; }

    public string LogisticsNo { get; set; }

    public DateTime CreateTime { get; set; }

    public QuaviNia.XTime.Shop.Order.Dto.Logistic.Logistic Logistic { get; set; }
}

/// <summary>
/// Where returned goods are sent: the supplier's (or the mall's refund) contact and address.
/// </summary>
public class SupplierResponseDto
{
    public string Name { get; set; }

    public string Mobile { get; set; }

    public int ProvinceId { get; set; }

    public string ProvinceName { get; set; }

    public int CityId { get; set; }

    public string CityName { get; set; }

    public int CountyId { get; set; }

    public string CountyName { get; set; }

    public string Address { get; set; }
}

/// <summary>
/// A bought item of mine.
/// </summary>
public class AfterSaleTypeRequestDto
{
    public Guid OrderGoodsId { get; set; }
}

/// <summary>
/// The kinds of after-sale case a bought item allows, and whether it is a mall (LinkedMall) goods.
/// </summary>
public class AfterSaleTypeResponseDto
{
    public bool IsLMOrderGoods { get; set; }

    public List<AfterSaleTypeDto> AfterSaleType { get; set; } = new();
}

public class AfterSaleTypeDto
{
    public AfterSaleType AfterSaleType { get; set; }

    public string AfterSaleTypeDesc { get; set; }
}

/// <summary>
/// A bought item of mine and the kind of after-sale case meant.
/// </summary>
public class AfterSaleGoodsStatusRequestDto
{
    public Guid OrderGoodsId { get; set; }

    public AfterSaleType AfterSaleType { get; set; }
}

/// <summary>
/// A state the goods may be in for the case.
/// </summary>
public class AfterSaleGoodsStatusResponseDto
{
    public AfterSaleGoodsStatus AfterSaleGoodsStatus { get; set; }

    public string AfterSaleGoodsStatusDesc { get; set; }
}

/// <summary>
/// A bought item of mine, the kind of after-sale case and the goods' state, to list the reasons allowed.
/// </summary>
public class AfterSalesReasonRequestDto
{
    public Guid OrderGoodsId { get; set; }

    public AfterSaleType AfterSaleType { get; set; }

    public AfterSaleGoodsStatus AfterSaleGoodsStatus { get; set; }
}

/// <summary>
/// BaoFu's notice of a split refund: which refund, and its state (S success, F failure, P or I in progress).
/// </summary>
public class AfterSaleOrderPaySplitRefundCallBackRequestDto
{
    public string RefundTradeId { get; set; }

    public string RefundOrderId { get; set; }

    public string RefundStatus { get; set; }

    public string ErrorMsg { get; set; }
}

/// <summary>
/// Whether the notice was applied, and to whose after-sale case.
/// </summary>
public class AfterSaleOrderPaySplitRefundCallBackResponseDto
{
    public bool Result { get; set; }

    public Guid? UserId { get; set; }

    public Guid AfterSaleOrderId { get; set; }
}
