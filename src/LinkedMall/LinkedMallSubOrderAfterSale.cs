using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// The refund case of a mall sub-order: the limits and reasons the mall offered, what was applied for, the
/// dispute the mall opened, and what its refund callback and refund detail said. Fees are in yuan.
/// </summary>
public class LinkedMallSubOrderAfterSale : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public BizClaimType BizClaimType { get; set; }

    public SubOrderGoodsStatus GoodsStatus { get; set; }

    public bool? MainOrderRefund { get; set; }

    public decimal MinRefundFee { get; set; }

    public decimal MaxRefundFee { get; set; }

    /// <summary>JSON of the reasons offered.</summary>
    public string ReasonList { get; set; }

    public decimal? ApplyRefundFee { get; set; }

    public int? ApplyRefundCount { get; set; }

    public long? ApplyReasonTextId { get; set; }

    public string LeaveMessage { get; set; }

    /// <summary>JSON of the pictures sent.</summary>
    public string LeavePictureLists { get; set; }

    public long? DisputeId { get; set; }

    public DisputeStatus? DisputeStatus { get; set; }

    public int? DisputeType { get; set; }

    public Guid? AfterSaleOrderId { get; set; }

    public string PayOrderId { get; set; }

    public string GmtCreate { get; set; }

    public string NoticeRefundFee { get; set; }

    public string PreviousRefundFee { get; set; }

    public string GoodsFee { get; set; }

    public string PostFee { get; set; }

    public string MessageType { get; set; }

    public string RefuseReasonId { get; set; }

    public string RefuseReasonText { get; set; }

    public string ReturnGoodsLogistics { get; set; }

    public int? OrderLogisticsStatus { get; set; }

    public int? ReturnGoodLogisticsStatus { get; set; }

    public string SellerRefuseReason { get; set; }

    public decimal? RefundFee { get; set; }

    public decimal? RealRefundFee { get; set; }

    public string DisputeDesc { get; set; }

    public string SellerAgreeMsg { get; set; }

    public string SellerRefuseAgreementMessage { get; set; }

    public string DisputeCreateTime { get; set; }

    public string DisputeEndTime { get; set; }

    public string RefunderAddress { get; set; }

    public string RefunderName { get; set; }

    public string RefunderTel { get; set; }

    public string RefunderZipCode { get; set; }
}
