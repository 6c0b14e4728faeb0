using System.ComponentModel;

namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// What an after-sale case asks for; the LinkedMall service's names are aliases of the after-sales names.
/// </summary>
public enum AfterSaleType
{
    [Description("仅退款")]
    RefundOnly = 1,

    [Description("退货退款")]
    ReturnAndRefund = 2,

    OnlyRefund = RefundOnly,

    ReturnOfGoodsThatNeedToBeFixed = ReturnAndRefund
}

/// <summary>
/// Where the goods of an after-sale case are; Delivered is the after-sales name of Received.
/// </summary>
public enum AfterSaleGoodsStatus
{
    [Description("未收到货")]
    NotReceived = 1,

    [Description("已收到货")]
    Received = 2,

    [Description("运输中")]
    InTransit = 3,

    Delivered = Received
}

/// <summary>
/// The state of an after-sale case, as the LinkedMall refund callback moves it.
/// </summary>
public enum AfterSaleStatus
{
    INVALID = 11,

    RETURNER_WITHDRAW = 12,

    WAITING_REFUND = 13,

    PROCESSED = 14
}
