using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;

/// <summary>
/// An order to place: on which site and channel, from which source, and its payload for that source.
/// </summary>
public class CreateShopOrderRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public OrderSource OrderSource { get; set; }

    public OrderType OrderType { get; set; }

    public DeliveryType DeliveryType { get; set; }

    /// <summary>The shop's order (OrderSource Shop).</summary>
    public CreateShopOrderDto ShopOrder { get; set; }

    /// <summary>The points-mall order (OrderSource PointMall), paid for by TotalNo's points deduction.</summary>
    public CreateShopOrderDto PointMallOrder { get; set; }

    /// <summary>The won prize to order (OrderSource ProbabilityGame).</summary>
    public GamePrizeOrderDto GamePrizeOrder { get; set; }

    public string TotalNo { get; set; }

    public Guid TotalOrderId { get; set; }
}

/// <summary>
/// What a shopper orders: the cart lines and extra-buy add-ons, where to, with which coupon, and who referred it.
/// </summary>
public class CreateShopOrderDto
{
    public List<ShopOrderGoodsSkuDto> ShopOrderGoodsSkuDto { get; set; } = new();

    public List<ShopOrderGoodsSkuDto> ExtraBuyGoodsSkuDto { get; set; } = new();

    public Guid UserAddressesId { get; set; }

    /// <summary>The shopper's coupon (UserCoupons.Id) to use.</summary>
    public Guid? UserCouponId { get; set; }

    /// <summary>The group buy to join; none opens a new one for a group-buy promotion's goods.</summary>
    public Guid? GroupBuyId { get; set; }

    public string Message { get; set; }

    /// <summary>A salesperson's promotion code.</summary>
    public string DistributionUserCode { get; set; }

    public Guid GroupSolitaireId { get; set; }
}

public class GamePrizeOrderDto
{
    public Guid GameId { get; set; }

    public Guid RecordId { get; set; }
}

/// <summary>
/// A cart line priced for the order: the goods and SKU, the count, the list and card prices, what the line costs
/// now and what each promotion took off, and how much of it is bought normally and how much under a promotion.
/// </summary>
public class NewShopOrderGoodsDto
{
    public Guid GoodsId { get; set; }

    public string GoodsCode { get; set; }

    public string GoodsName { get; set; }

    public int Type { get; set; }

    public bool IsGift { get; set; }

    public Guid SupplierId { get; set; }

    public ReduceStockType ReduceStockType { get; set; }

    public Guid SkuId { get; set; }

    public string SkuCode { get; set; }

    public string SkuName { get; set; }

    public string SkuThumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public decimal CostPrice { get; set; }

    public int SkuCount { get; set; }

    /// <summary>What the line costs.</summary>
    public decimal ActualPrice { get; set; }

    public string EquityCard { get; set; } = string.Empty;

    public decimal EquityCardPrice { get; set; }

    public Guid MarketingId { get; set; }

    public ShopMarketingType? MarketingType { get; set; }

    public string Config { get; set; } = string.Empty;

    public bool UseCoupon { get; set; } = true;

    public OrderGoodsType OrderGoodsType { get; set; }

    public int CloseTimeMinutes { get; set; }

    public decimal TimeLimitAmount { get; set; }

    public decimal GroupBuyDiscountAmount { get; set; }

    public decimal PackageDiscountAmount { get; set; }

    public decimal ExtraBuyAmount { get; set; }

    public decimal NthDiscountAmount { get; set; }

    public decimal FullMuchDiscountAmount { get; set; }

    public decimal SecKillAmount { get; set; }

    public int NormalCount { get; set; }

    public decimal NormalAmount { get; set; }

    public int MarketingCount { get; set; }

    public decimal MarketingAmount { get; set; }
}

/// <summary>
/// The BaoFu payment notice: the payment service's number for the payment, its state (SUCCESS, PAY_ERROR...),
/// its trade number and the amount paid in cents.
/// </summary>
public class ShopOrderPayBfCallBackRequestDto
{
    public string OutTradeNo { get; set; }

    public string TxnState { get; set; }

    public string TradeNo { get; set; }

    public string SuccAmt { get; set; }
}

public class ShopOrderPayBfCallBackResponseDto
{
    public Guid? UserId { get; set; }

    public Guid TotalOrderId { get; set; }
}

/// <summary>
/// A page of my total orders of a site and channel, filtered by words, dates, delivery and state.
/// </summary>
public class TotalOrdersPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public OrderCategory OrderCategory { get; set; }

    public OrderType? Type { get; set; }

    public string Keyword { get; set; }

    public DeliveryType? DeliveryType { get; set; }

    public OrderStatus? Status { get; set; }

    /// <summary>1, 2 or 3: the last 1, 3 or 6 months.</summary>
    public int? OrderCreateDateRange { get; set; }

    public DateTime? OrderCreateDateStart { get; set; }

    public DateTime? OrderCreateDateEnd { get; set; }
}

public class TotalOrdersPageResponseDto
{
    public Guid Id { get; set; }

    public string TotalOrderNo { get; set; }

    public OrderStatus Status { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public OrderType Type { get; set; }

    public decimal TotalPayMoney { get; set; }

    public int UsedPoints { get; set; }

    public DateTime CreateTime { get; set; }

    public Guid? GroupBuyId { get; set; }

    public int GroupBuyRemainderCount { get; set; }

    public List<ShopOrderInfoDto> ShopOrder { get; set; } = new();
}

public class ShopOrderInfoDto
{
    public Guid Id { get; set; }

    public string OrderNo { get; set; }

    public OrderStatus Status { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public DeliveryType Type { get; set; }

    public decimal TotalPayMoney { get; set; }

    public int UsedPoints { get; set; }

    public string Message { get; set; }

    public string Remark { get; set; }

    public List<ShopOrderGoodsDto> ShopOrderGoods { get; set; } = new();
}
