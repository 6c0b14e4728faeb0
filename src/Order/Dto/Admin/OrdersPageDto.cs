using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.XTime.Shop.Order.Dto.Admin;

/// <summary>
/// Which orders of the site (header SiteCode) the admin list shows: category, agency orders, a time range, state,
/// a search box, one user, one promotion, and the device's channel.
/// </summary>
public class OrdersPageRequestDto : PagedAndSortedResultRequestDto
{
    public string SiteCode { get; set; }

    public Guid? SiteId { get; set; }

    public long? EquipmentId { get; set; }

    public OrderCategory? Category { get; set; }

    /// <summary>1: only UserId's orders; 2: only orders of agency buyers.</summary>
    public int QueryType { get; set; }

    /// <summary>1: StartTime..EndTime is the creation time; 2: the payment time.</summary>
    public int TimeRange { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public OrderStatus? Status { get; set; }

    public DeliveryStatus? DeliveryStatus { get; set; }

    /// <summary>What KeyWord is searched in: 1 order number, 2 nickname, 3 phone, 4 consignee, 5 total order number, 6 user id.</summary>
    public int SearchType { get; set; }

    public string KeyWord { get; set; }

    public Guid? UserId { get; set; }

    public Guid? MarketingId { get; set; }
}

/// <summary>
/// An order in the admin list: its money, buyer, agency leader, items, whether it has parcels, and what its
/// after-sale cases refunded.
/// </summary>
public class OrdersPageResponseDto : UserOrdersPageResponseDto
{
    public long GroupTuanLeaderUserId { get; set; }

    public string GroupTuanLeaderGrade { get; set; }

    public bool HasLogistics { get; set; }

    public string SupplierName { get; set; }

    public decimal GroupRedeems { get; set; }
}

/// <summary>
/// An item of an order as the admin sees it: what, how many at what price, stock left, its promotion and its
/// after-sale case.
/// </summary>
public class ShopOrderGoodsDto
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SKUId { get; set; }

    public string SKUCode { get; set; }

    public string SKUName { get; set; }

    public string SKUThumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public bool IsGift { get; set; }

    public int OrderGoodsSkuCount { get; set; }

    public int StockQuantity { get; set; }

    public decimal Price { get; set; }

    public decimal ActualPrice { get; set; }

    public decimal CouponPrice { get; set; }

    public decimal PromotionMoney { get; set; }

    public decimal AdjustMoney { get; set; }

    public decimal PointsDeductionMoney { get; set; }

    /// <summary>Price - PromotionMoney - AdjustMoney - PointsDeductionMoney.</summary>
    public decimal RealPayMoney { get; set; }

    public int UsedPoints { get; set; }

    public OrderStatus OrderStatus { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public Guid? MarketingId { get; set; }

    public MarketingInfoDto MarketingInfo { get; set; }

    public AfterSalesOrderInfo AfterSalesOrderInfo { get; set; }
}

/// <summary>
/// The promotion of an order's item, as the shopper's views show it.
/// </summary>
public class MarketingInfoDto : QuaviNia.XTime.Shop.Goods.Public.Dto.MarketingInfoDto
{
}

/// <summary>
/// The after-sale case of an order's item: its kind, state and refund.
/// </summary>
public class AfterSalesOrderInfo
{
    public Guid Id { get; set; }

    public string No { get; set; }

    public AfterSaleType AfterSaleType { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public decimal RefundMoney { get; set; }
}
