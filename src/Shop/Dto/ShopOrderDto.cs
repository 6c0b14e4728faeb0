using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods.Public.Dto;

namespace QuaviNia.XTime.Shop.Shop.Dto;

/// <summary>
/// A cart line: the SKU and how many.
/// </summary>
public class ShopOrderGoodsSkuDto
{
    public Guid SkuId { get; set; }

    public int SkuGoodsCount { get; set; }
}

/// <summary>
/// How many of a goods one shopper may buy in a period (all time, day, week, month or year).
/// </summary>
public class LimitPurchaseDto
{
    public LimitPurchaseType Type { get; set; }

    public int LimitCount { get; set; }
}

/// <summary>
/// A goods whose purchase limit the order would break, and how many more may still be bought.
/// </summary>
public class ShopOrderGoodsLimitDto
{
    public Guid GoodsId { get; set; }

    public int Count { get; set; }

    public LimitPurchaseDto LimitPurchase { get; set; }

    public List<Guid> SkuIds { get; set; }
}

/// <summary>
/// The placed order, or, when nothing was placed, the purchase limits that stopped it.
/// </summary>
public class CreateShopOrderResponseDto
{
    public Guid TotalOrderId { get; set; }

    public string TotalNo { get; set; }

    public decimal TotalPayMoney { get; set; }

    public List<ShopOrderGoodsLimitDto> ShopOrderGoodsLimit { get; set; } = new();
}

/// <summary>
/// The state to move my order to: Cancelled, or Completed / Received to confirm receipt.
/// </summary>
public class UpdateShopOrderStatusRequestDto
{
    public OrderStatus OrderStatus { get; set; }
}

public class UpdateShopOrderStatusResponseDto
{
    public bool Result { get; set; }
}

public class UpdateShopGoodsStockResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// The new delivery address of my total order.
/// </summary>
public class UpdateOrderAddressAppRequestDto
{
    public string UserName { get; set; }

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
/// A sign for placing an order, for the SKUs about to be ordered.
/// </summary>
public class ShopOrderSignGenerateRequestDto
{
    public List<Guid> SkuIds { get; set; } = new();
}

/// <summary>
/// Which total order to pay, on which site, through which application client (by its code).
/// </summary>
public class TotalOrderRequestDto
{
    public string SiteCode { get; set; }

    public Guid TotalOrderId { get; set; }

    public string ClientId { get; set; }
}

/// <summary>
/// What a payment gives the client to pay with: a string, or the WeChat pay fields.
/// </summary>
public class TotalOrderResponseDto
{
    public object Data { get; set; }
}

/// <summary>
/// Pay a total order: with WeChat, or with BaoFu's WeChat (the pay request to send, which the shop completes).
/// </summary>
public class ShopOrderPayRequestDto
{
    public TotalOrderRequestDto TotalOrderRequestDto { get; set; }

    public PayMethod PayMethod { get; set; }

    public QuaviNia.BaoFu.Payment.Dtos.UnifiedOrderCreateRequestDto UnifiedOrderCreateRequestDto { get; set; }
}

public class OrderPayResponseDto
{
    public int JumpType { get; set; }

    public string Data { get; set; }

    public string AppId { get; set; }

    public string BeUsedOrderNo { get; set; }

    public decimal BeUsedMoney { get; set; }

    public string BeUsedMoneyCompare { get; set; }

    public bool IsTotalOrder { get; set; }
}

public class OrderPayCallbackResponseDto
{
    public string code { get; set; }
}

/// <summary>
/// Which of my total orders to pay on a site and channel.
/// </summary>
public class CreateOrderListPayRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid TotalOrderId { get; set; }
}

public class ShopOrderResponseDto
{
    public Guid TotalOrderId { get; set; }

    public decimal TotalPayMoney { get; set; }
}

public class GetTotalOrderRequestDto
{
    public string SiteCode { get; set; }

    public Guid TotalOrderId { get; set; }
}

public class GetTotalOrderResponseDto
{
    public string TotalNo { get; set; }

    public OrderStatus Status { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public DeliveryType DeliveryType { get; set; }

    public decimal TotalPayMoney { get; set; }

    public DateTime CloseTime { get; set; }
}

public class GetTotalOrderPaymentStatusRequestDto
{
    public string SiteCode { get; set; }

    public Guid TotalOrderId { get; set; }
}

public class GetTotalOrderPaymentStatusResponseDto
{
    public OrderStatus Status { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public DateTime? PayDate { get; set; }
}

/// <summary>
/// My total order in full: its orders with their goods, the coupon used and where it goes.
/// </summary>
public class GetTotalOrderInfoResponseDto
{
    public ShopTotalOrderInfo ShopTotalOrderInfo { get; set; }

    public List<ShopOrderInfo> ShopOrderInfo { get; set; } = new();

    public OrderCoupons OrderCoupons { get; set; }

    public ShopOrderAddress ShopOrderAddress { get; set; }
}

public class ShopTotalOrderInfo
{
    public Guid Id { get; set; }

    public string TotalNo { get; set; }

    public OrderStatus Status { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public decimal TotalAmount { get; set; }

    public decimal TotalPayMoney { get; set; }

    public DateTime CloseTime { get; set; }

    public DateTime? PayDate { get; set; }

    public DateTime CreateTime { get; set; }

    /// <summary>Whether an invoice may be asked for.</summary>
    public bool IsInvoices { get; set; }

    public Guid? GroupBuyId { get; set; }

    public int GroupBuyRemainderCount { get; set; }
}

public class ShopOrderInfo
{
    public Guid Id { get; set; }

    public string No { get; set; }

    public OrderStatus Status { get; set; }

    public PaymentStatus PaymentStatus { get; set; }

    public decimal TotalPayMoney { get; set; }

    public string Message { get; set; }

    public string LogisticsName { get; set; }

    public string LogisticsCode { get; set; }

    public string LogisticsNo { get; set; }

    public List<ShopOrderGoodsDto> ShopOrderGoods { get; set; } = new();
}

/// <summary>
/// A bought item as the buyer sees it: what, how many at what price, its promotion, and whether an after-sale
/// case or a review is possible.
/// </summary>
public class ShopOrderGoodsDto
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public int Type { get; set; }

    public bool IsGift { get; set; }

    public Guid SKUId { get; set; }

    public string SKUName { get; set; }

    public string SKUThumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public int Count { get; set; }

    public decimal Price { get; set; }

    public decimal ActualPrice { get; set; }

    public string EquityCard { get; set; }

    public decimal EquityCardPrice { get; set; }

    public decimal PromotionMoney { get; set; }

    public decimal PointsDeductionMoney { get; set; }

    public int UsedPoints { get; set; }

    public OrderStatus OrderStatus { get; set; }

    public OrderGoodsType OrderGoodsType { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public Guid MarketingId { get; set; }

    public MarketingInfoDto MarketingInfo { get; set; }

    public Guid? AfterSalesOrderId { get; set; }

    public Guid? FirstDistributionUserId { get; set; }

    /// <summary>OrderAfterSaleStatus: a case applied for, none, or too late for one.</summary>
    public AfterSaleStatus? OrderAfterSaleStatus { get; set; }

    public IsReview? IsReview { get; set; }

    public Guid? ReviewId { get; set; }
}

/// <summary>
/// The coupon a total order used.
/// </summary>
public class OrderCoupons
{
    public Guid Id { get; set; }

    public Guid CouponsId { get; set; }

    public string Name { get; set; }

    public decimal CouponsParam { get; set; }

    public decimal CouponsCondition { get; set; }
}

public class ShopOrderAddress
{
    public string UserName { get; set; }

    public string Mobile { get; set; }

    public string ProvinceName { get; set; }

    public string CityName { get; set; }

    public string CountyName { get; set; }

    public string Address { get; set; }
}

/// <summary>
/// A group-buy line of an order: how many of the SKU it takes.
/// </summary>
public class OrderPingTuanActivityStockOutInput
{
    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public int GoodsCount { get; set; }
}
