/*
 * Shapes one order for the admin side as plain data with no behaviour: its money and refund
 * amounts, delivery and pick-up details, buyer and address, group-buy partner, and its item,
 * parcel and payment data. OrderAddressesDto and OrderLogisticsDto nest into OrdersDto through
 * UserAddress and OrderLogisticsDtos. Nothing here computes a value, so whatever maps an order
 * must fill every field itself.
 */
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Order.Dto.Admin;

/// <summary>
/// An order in full for the admin: money, delivery and pick-up, the buyer and address (masked), its group buy,
/// items, parcels, profit shares and payment.
/// </summary>
public class OrdersDto
{
    public Guid OrderId { get; set; }

    public string No { get; set; }

    /// <summary>
    /// Nullable, so an order with no parent carries null here rather than an empty Guid.
    /// </summary>
    public Guid? ParentId { get; set; }

    public OrderCategory Category { get; set; }

    public OrderStatus Status { get; set; }

    public string OrderStatusFirm { get; set; }

    public int PayType { get; set; }

    public DateTime? PayTime { get; set; }

    public DateTime? ExpireTime { get; set; }

    public DateTime? ExpireTimeDeadline { get; set; }

    public decimal TotalMoney { get; set; }

    public decimal TotalPayMoney { get; set; }

    public decimal AdjustBeforeMoney { get; set; }

    public decimal CouponPrice { get; set; }

    public string CouponIds { get; set; }

    public Guid? UserCouponId { get; set; }

    public decimal Freight { get; set; }

    public int Points { get; set; }

    public decimal PointDeductionMoney { get; set; }

    public decimal IntegralDeductionPrice { get; set; }

    public decimal RefundMoney { get; set; }

    public int RefundPoints { get; set; }

    public decimal RefundCouponPrice { get; set; }

    public decimal RefundFreight { get; set; }

    public int OrderGoodsSkuCount { get; set; }

    public string Remark { get; set; }

    public string UpdateUser { get; set; }

    public DeliveryType DeliveryType { get; set; }

    public DeliveryStatus DeliveryStatus { get; set; }

    public DateTime? DeliveryTime { get; set; }

    public Guid? DeliveryAdsId { get; set; }

    public int DeliveryMinute { get; set; }

    public string DeliveryRemark { get; set; }

    public string DeliveryUser { get; set; }

    public string DeliveryCode { get; set; }

    public Guid? DeliveryExpressId { get; set; }

    public string DeliveryExpressNo { get; set; }

    public string DeliveryExpressCode { get; set; }

    public DateTime? ExtractTime { get; set; }

    public DateTime? ReorderTime { get; set; }

    public string ExtractPointCode { get; set; }

    public int ExtractPointType { get; set; }

    public Guid? ExtractStoreId { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public string Mobile { get; set; }

    /// <summary>
    /// Null unless the mapper sets it, since unlike the list properties no default instance is
    /// created. UserAddressDeatil is a separate string that is filled on its own.
    /// </summary>
    public OrderAddressesDto UserAddress { get; set; }

    public string UserAddressDeatil { get; set; }

    /// <summary>1 when the buyer started the group buy, else 0.</summary>
    public int GrouponIsLeader { get; set; }

    public string GrouponLinkUserNickName { get; set; }

    public string GrouponLinkUserPicUrl { get; set; }

    public int GrouponLinkUserOrderSkuNum { get; set; }

    /// <summary>
    /// Starts as an empty list so callers can enumerate it with no null check when an order has no
    /// items. A mapper that assigns null would undo this.
    /// </summary>
    public List<ShopOrderGoodsDto> ShopOrderGoodsDtos { get; set; } = new();

    /// <summary>
    /// Starts empty for the same reason, so an order that is not yet shipped gives zero parcels
    /// rather than null.
    /// </summary>
    public List<OrderLogisticsDto> OrderLogisticsDtos { get; set; } = new();

    public bool IsShowPay { get; set; }

    public decimal UserBonus { get; set; }

    public decimal UserProfit { get; set; }

    public decimal TotalProfit { get; set; }

    public decimal TotalBonus { get; set; }

    public decimal MarketBonus { get; set; }

    public string PayStatusFirm { get; set; }

    /// <summary>
    /// Nullable, so an order with no payment linked carries null here.
    /// </summary>
    public Guid? PayId { get; set; }

    public string WxPrepayId { get; set; }

    public string WxCodeUrl { get; set; }
}

/// <summary>
/// Where an order is delivered.
/// </summary>
public class OrderAddressesDto
{
    /// <summary>
    /// Key of the stored address row, which is separate from the order's own Id.
    /// </summary>
    public Guid Id { get; set; }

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
/// A parcel an order was shipped in.
/// </summary>
public class OrderLogisticsDto
{
    public Guid Id { get; set; }

    /// <summary>
    /// Id is this parcel row's own key. LogisticsId, LogisticsName and LogisticsCode describe the
    /// logistics entry the parcel went with, and LogisticsNo is the parcel's number.
    /// </summary>
    public Guid LogisticsId { get; set; }

    public string LogisticsName { get; set; }

    public string LogisticsCode { get; set; }

    public string LogisticsNo { get; set; }
}
