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

    [Description("换货")]
    Exchange = 3,

    [Description("补发商品")]
    补发商品 = 4,

    [Description("无理由退款")]
    NoReasonRefund = 5,

    OnlyRefund = RefundOnly,

    ReturnOfGoodsThatNeedToBeFixed = ReturnAndRefund,

    退货退款 = ReturnAndRefund,

    换货 = Exchange,

    Refund = RefundOnly,

    SalesReturn = ReturnAndRefund,

    Retreatment = ReturnAndRefund,

    /// <summary>The admin's name of an exchange.</summary>
    RefundCertificate = Exchange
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

    [Description("收货异常")]
    AbnormalReceipt = 4,

    Delivered = Received,

    NotSend = NotReceived,

    NoReceived = NotReceived
}

/// <summary>
/// The state of an after-sale case (and of the goods and orders it touches); the names of several generations
/// of the code are aliases of one value each. 0 is no case.
/// </summary>
public enum AfterSaleStatus
{
    NoRefund = 0,

    /// <summary>Applied for, waiting for the shop.</summary>
    AfterSaleApply = 1,

    /// <summary>Turned down by the shop's first check.</summary>
    Rejected = 2,

    /// <summary>Waiting for the supplier's check.</summary>
    WaitSJAudited = 3,

    /// <summary>A refund, return or exchange asked for, waiting for the shop's check.</summary>
    WaitAudited = 4,

    Refuse = 5,

    /// <summary>Closed without a refund.</summary>
    INVALID = 11,

    /// <summary>Withdrawn by the buyer.</summary>
    RETURNER_WITHDRAW = 12,

    WAITING_REFUND = 13,

    PROCESSED = 14,

    /// <summary>Goods taken back, not refunded.</summary>
    进入商品未退款 = 15,

    /// <summary>Refunded in full.</summary>
    款项实际已全额退回 = 16,

    /// <summary>Refunded without a return.</summary>
    仅退款成功 = 17,

    /// <summary>Accepted by the supermarket's after-sales.</summary>
    SupermarketAfterSalesAccepted = 18,

    /// <summary>Accepted, waiting for the buyer to send the goods back.</summary>
    WaitSendGood = 6,

    /// <summary>The shop has the returned goods.</summary>
    WaitGetGood = 8,

    /// <summary>The buyer has the exchanged goods.</summary>
    Delivered = 9,

    /// <summary>Goods on their way back to the shop (the buyer's parcel).</summary>
    Invalid = 19,

    /// <summary>Goods on their way to the buyer again (the shop's parcel).</summary>
    End = 20,

    /// <summary>Closed by the system.</summary>
    SystemClose = 21,

    /// <summary>The refund was turned down or failed.</summary>
    AuditRejected = 22,

    /// <summary>An item whose after-sale window has passed (display only).</summary>
    超时 = 30,

    Normal = NoRefund,

    NoAfterSale = NoRefund,

    RefundApply = WaitAudited,

    ReturnGoodApply = WaitAudited,

    Exchange = WaitAudited,

    NoApply = WaitAudited,

    ReturnGoodlogistics = Invalid,

    Exchanging = End,

    WaitVerification = End,

    RefundClose = INVALID,

    Cancel = RETURNER_WITHDRAW,

    PrepareRefund = WAITING_REFUND,

    FinishRefund = 款项实际已全额退回,

    Completed = 款项实际已全额退回,

    RefundSuccessed = 款项实际已全额退回,

    NotApproved = SystemClose,

    RefundFailed = AuditRejected,

    关闭 = INVALID,

    Closed = INVALID,

    Withdraw = RETURNER_WITHDRAW,

    Revoked = RETURNER_WITHDRAW,

    Applied = AfterSaleApply,

    Refused = Refuse
}

/// <summary>
/// AfterSaleStatus under the names of the order goods: a case applied for, none, or one no longer possible.
/// </summary>
public static class OrderAfterSaleStatus
{
    public const AfterSaleStatus 申请中 = AfterSaleStatus.AfterSaleApply;

    public const AfterSaleStatus 正常 = AfterSaleStatus.NoRefund;

    public const AfterSaleStatus 超时 = AfterSaleStatus.超时;

    public const AfterSaleStatus Pending = AfterSaleStatus.AfterSaleApply;

    public const AfterSaleStatus Completed = AfterSaleStatus.款项实际已全额退回;

    public const AfterSaleStatus Refused = AfterSaleStatus.Refuse;

    public const AfterSaleStatus Canceled = AfterSaleStatus.Withdraw;
}

/// <summary>
/// AfterSaleStatus under the names of the supermarket after-sales.
/// </summary>
public static class ShopAfterSaleStatus
{
    public const AfterSaleStatus Null = AfterSaleStatus.NoRefund;

    public const AfterSaleStatus Closed = AfterSaleStatus.关闭;

    public const AfterSaleStatus SupermarketProcessingCompletion = AfterSaleStatus.PROCESSED;

    public const AfterSaleStatus SupermarketAfterSalesAccepted = AfterSaleStatus.SupermarketAfterSalesAccepted;
}

/// <summary>
/// Whether the money of an after-sale case has gone back; Not and Awaiting are the names of a case just opened,
/// Closed the callback's name of a refund done.
/// </summary>
public enum RefundStatus
{
    NotRefund = 0,

    Refunding = 1,

    Refunded = 2,

    Fail = 3,

    Not = NotRefund,

    Awaiting = NotRefund,

    Closed = Refunded
}

/// <summary>
/// Who moved an after-sale case.
/// </summary>
public enum OperatorType
{
    Customer = 1,

    System = 2,

    Administrators = 3,

    LinkedMall = 4
}

/// <summary>
/// The tabs of the admin after-sales list.
/// </summary>
public enum AdminAfterSaleOrderStatus
{
    ALL = 0,

    WaitAudited = 1,

    WaitSendGood = 2,

    WaitGetGood = 3,

    FinishRefund = 4,

    RefundClose = 5,

    SystemClose = 6,

    WaitVerification = 7
}

/// <summary>
/// The tabs of the buyer's after-sales list.
/// </summary>
public enum AfterSaleOrderListStatus
{
    Ongoing = 1,

    Completed = 2,

    Cancel = 3
}

/// <summary>
/// A BaoFu split-refund application: applied for, sent, refunded, failed or cancelled; the callback's names are
/// aliases.
/// </summary>
public enum OrderPaySplitRefundApplyStatus
{
    Pending = 0,

    Processing = 1,

    Successful = 2,

    Failed = 3,

    Canceled = 4,

    RefundApply = Pending,

    RefundSendMq = Processing,

    RefundSuccess = Successful,

    RefundFail = Failed
}
