using System.ComponentModel;

namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Which of the mall's five callbacks a callback record holds.
/// </summary>
public enum CallBackType
{
    SyncDistributionStatus = 1,

    SyncDistributionOrderInfo = 2,

    SyncDistributionLogisticsInfo = 3,

    SyncDistributionRefundInfo = 4,

    DistributionItemChange = 5
}

/// <summary>
/// A mall purchase trade's state, under the names the mall's status callback sends; CREATED until it says otherwise.
/// </summary>
public enum DistributionTradeStatus
{
    CREATED = 0,

    NORMAL_CLOSE = 1,

    ABNORMAL_CLOSE = 2
}

/// <summary>
/// A mall main or sub order's state, under the names the mall sends; the order area's names are aliases.
/// </summary>
public enum LinkedMallOrderStatus
{
    WAIT_SELLER_SEND = 1,

    WAIT_BUYER_CONFIRM_GOODS = 2,

    TRADE_FINISHED = 3,

    TRADE_CLOSED = 4,

    WaitSellerSend = WAIT_SELLER_SEND,

    WaitBuyerConfirmGoods = WAIT_BUYER_CONFIRM_GOODS
}

/// <summary>
/// A mall order's parcel state, under the names the mall sends.
/// </summary>
public enum LogisticsStatus
{
    NOT_SHIPPED = 1,

    SHIPPED = 2,

    SIGNED = 3,

    NotShip = NOT_SHIPPED,

    Chinaebsigningordering = SHIPPED,

    NoticeSigning = SIGNED
}

/// <summary>
/// The mall's claim type: 1 refund only, 3 return and refund.
/// </summary>
public enum BizClaimType
{
    Refund = 1,

    Return = 3,

    HUABIAO_REFUND_RETURN = Return
}

/// <summary>
/// Where the goods of a mall sub-order are, as the mall's refund calls take it.
/// </summary>
public enum SubOrderGoodsStatus
{
    HaveNotReceive = 1,

    HaveReceive = 2,

    InTransit = 3
}

/// <summary>
/// The state of a refund dispute at the mall, by the mall's numbers.
/// </summary>
public enum DisputeStatus
{
    WAITING_SELLER_AGREE = 1,

    BUYER_CANCEL = 5,

    SETTLED = 6,

    TRADE_NORMAL_CLOSE = 7
}

/// <summary>
/// A mall SKU's sale state.
/// </summary>
public enum ItemStatus
{
    [Description("在售")]
    OnSale = 1
}
