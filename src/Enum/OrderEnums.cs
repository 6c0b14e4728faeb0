namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// An order's state, for total orders, orders and order goods alike. The names of several generations of the
/// code are aliases of one value each: 1 awaiting payment, 2 cancelled or closed, 3 paid and awaiting shipment,
/// 4 shipped, 5 signed for, 6 completed.
/// </summary>
public enum OrderStatus
{
    /// <summary>Placed and not paid.</summary>
    WaitForPayment = 1,

    /// <summary>Cancelled by the buyer, or closed unpaid.</summary>
    Cancelled = 2,

    /// <summary>Paid and handed to the supplier, not yet shipped.</summary>
    PendingDelivery = 3,

    /// <summary>Shipped, on its way to the buyer.</summary>
    Shipped = 4,

    /// <summary>Signed for by the buyer.</summary>
    Delivered = 5,

    Completed = 6,

    待付款 = WaitForPayment,

    新建订单 = WaitForPayment,

    待支付 = WaitForPayment,

    Pending = WaitForPayment,

    AwaitingPayment = WaitForPayment,

    AwaitingFulfillment = WaitForPayment,

    InReview = WaitForPayment,

    Closed = Cancelled,

    AwaitingShipment = PendingDelivery,

    ISSUED = PendingDelivery,

    WAITING_RECEIVING = Shipped,

    WAITING_REVIEW = Delivered,

    Received = Completed,

    Complete = Completed,

    /// <summary>The admin's name of a completed order.</summary>
    Finish = Completed,

    WaitForReceiveGoods = Shipped,

    Fulfilled = Completed,

    Pay = WaitForPayment,

    Ship = PendingDelivery,

    Cancel = Cancelled,

    Canceled = Cancelled,

    已完成 = Completed
}

/// <summary>
/// OrderStatus under the names of the order goods code.
/// </summary>
public static class OrderStatusEnum
{
    public const OrderStatus Unpaid = OrderStatus.WaitForPayment;
}

/// <summary>
/// OrderStatus under the names of the time-limit promotion.
/// </summary>
public static class ShopOrderStatus
{
    public const OrderStatus UnPaid = OrderStatus.WaitForPayment;
}

/// <summary>
/// Whether an order has been delivered.
/// </summary>
public enum DeliveryStatus
{
    NON_DELIVERY = 0,

    DELIVERED = 1,

    /// <summary>The admin list's filter for orders still to ship.</summary>
    DeliveryWaiting = 2,

    /// <summary>Picked up by the buyer.</summary>
    DeliveryExtractGood = 3,

    Normal = NON_DELIVERY,

    DeliveryParent = DELIVERED
}

/// <summary>
/// The kind of an order.
/// </summary>
public enum OrderCategory
{
    GENERAL = 0,

    AgencyOrderManagement = 1,

    /// <summary>An order of a distributor, listed under its agency.</summary>
    ChildOrder = 2,

    Normal = GENERAL
}

/// <summary>
/// Where an order comes from; OrderNormal is the shop's older name.
/// </summary>
public enum OrderSource
{
    Shop = 1,

    PointMall = 2,

    ProbabilityGame = 3,

    PingTuanActivity = 4,

    OrderNormal = Shop
}

/// <summary>
/// How an order is made up.
/// </summary>
public enum OrderType
{
    Common = 0,

    GrouponJoin = 1,

    GrouponParent = 2
}

/// <summary>
/// How an order reaches the buyer.
/// </summary>
public enum DeliveryType
{
    Logistics = 1
}

/// <summary>
/// How a total order is paid.
/// </summary>
public enum PayMethod
{
    WeChat = 1,

    BaoFuWeChat = 2
}

/// <summary>
/// Whether an order line is bought normally or as an extra-buy add-on.
/// </summary>
public enum OrderGoodsType
{
    Normal = 0,

    加价购商品 = 1
}

/// <summary>
/// OrderGoodsType under the order code's older name.
/// </summary>
public static class OrderGoodsTypeEnum
{
    public const OrderGoodsType Normal = OrderGoodsType.Normal;
}

/// <summary>
/// Whether a bought item can be reviewed.
/// </summary>
public enum IsReview
{
    能点评 = 1,

    不能点评 = 2,

    已评价 = 3
}

/// <summary>
/// Whether an order's address is the delivery address or one an after-sale case sends to.
/// </summary>
public enum SaleStatus
{
    Normal = 0,

    Aftersale = 1
}

/// <summary>
/// SaleStatus under the admin after-sales' name.
/// </summary>
public static class OrderAddressSaleStatus
{
    public const SaleStatus IsAfterSale = SaleStatus.Aftersale;
}

/// <summary>
/// Whether the stock of a group-buy line went back when the group buy failed.
/// </summary>
public enum MarketingFailRestockStatus
{
    NotRestock = 0,

    Restock = 1
}

/// <summary>
/// A buyer's group buy: running, made up, or cancelled.
/// </summary>
public enum GrouponStatus
{
    Ongoing = 0,

    Succeeded = 1,

    Cancel = 2
}

/// <summary>
/// Whether an order's parcel row stands or was cancelled.
/// </summary>
public enum OrderLogisticsStatus
{
    Normal = 0,

    Cancel = 1
}
