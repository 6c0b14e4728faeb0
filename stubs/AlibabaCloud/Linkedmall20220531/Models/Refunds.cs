// Stand-in for the LinkedMall OpenAPI SDK: request and response types of refunds (disputes) on distribution sub-orders.
//
// Number tables used by these types (the stand-in's own; callers' enums use the same numbers):
//   BizClaimType / DisputeType: 1 = refund only, 3 = return goods and refund.
//   GoodsStatus: 1 = goods not received, 2 = goods received, 3 = goods sent back.
//   DisputeStatus: 1 WAITING_SELLER_AGREE, 2 WAITING_BUYER_RETURN (seller agreed a return),
//                  3 WAITING_SELLER_CONFIRM (goods sent back), 4 SELLER_REFUSE, 5 BUYER_CANCEL, 6 SETTLED,
//                  7 TRADE_NORMAL_CLOSE. Open disputes are 1, 2 and 3.
//   OrderLogisticsStatus: 1 = not shipped, 2 = shipped, 3 = received.
//   ReturnGoodLogisticsStatus: 0 = nothing sent back, 1 = sent back (return logistics submitted).
// Money is in cents; dates are "yyyy-MM-dd HH:mm:ss".
namespace AlibabaCloud.SDK.Linkedmall20220531.Models
{
    /// <summary>Asks what a refund of a sub-order may be: the reasons of the claim type and the fee range.</summary>
    public class InitApplyRefund4DistributionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string SubDistributionOrderId { get; set; }

        public int? BizClaimType { get; set; }

        public int? GoodsStatus { get; set; }
    }

    public class InitApplyRefund4DistributionResponse
    {
        public int? StatusCode { get; set; }

        public InitApplyRefund4DistributionResponseBody Body { get; set; }
    }

    public class InitApplyRefund4DistributionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public InitApplyRefund4DistributionResponseBodyModel Model { get; set; }

        public class InitApplyRefund4DistributionResponseBodyModel
        {
            public List<InitApplyRefund4DistributionResponseBodyModelRefundReasonList> RefundReasonList { get; set; }

            public InitApplyRefund4DistributionResponseBodyModelMaxRefundFeeData MaxRefundFeeData { get; set; }

            /// <summary>True when the main order holds only this sub-order.</summary>
            public bool? MainOrderRefund { get; set; }

            public class InitApplyRefund4DistributionResponseBodyModelRefundReasonList
            {
                /// <summary>The reason id (digits); send it back as ApplyReasonTextId.</summary>
                public string ReasonTextId { get; set; }

                public string ReasonTips { get; set; }

                /// <summary>At least one picture must come with this reason.</summary>
                public bool? ProofRequired { get; set; }

                /// <summary>A LeaveMessage must come with this reason.</summary>
                public bool? RefundDescRequired { get; set; }
            }

            public class InitApplyRefund4DistributionResponseBodyModelMaxRefundFeeData
            {
                public long? MinRefundFee { get; set; }

                public long? MaxRefundFee { get; set; }
            }
        }
    }

    /// <summary>Opens a dispute (refund application) on a sub-order.</summary>
    public class ApplyRefund4DistributionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string SubDistributionOrderId { get; set; }

        public int? BizClaimType { get; set; }

        public int? GoodsStatus { get; set; }

        /// <summary>In cents; 0 &lt; fee ≤ unit price × number.</summary>
        public long? ApplyRefundFee { get; set; }

        /// <summary>1 ≤ count ≤ number.</summary>
        public int? ApplyRefundCount { get; set; }

        public long? ApplyReasonTextId { get; set; }

        public string LeaveMessage { get; set; }

        public List<ApplyRefund4DistributionRequestLeavePictureLists> LeavePictureLists { get; set; }

        public class ApplyRefund4DistributionRequestLeavePictureLists
        {
            public string Picture { get; set; }

            public string Desc { get; set; }
        }
    }

    public class ApplyRefund4DistributionResponse
    {
        public int? StatusCode { get; set; }

        public ApplyRefund4DistributionResponseBody Body { get; set; }
    }

    public class ApplyRefund4DistributionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public ApplyRefund4DistributionResponseBodyModel Model { get; set; }

        public class ApplyRefund4DistributionResponseBodyModel
        {
            public long? DisputeId { get; set; }

            public int? DisputeStatus { get; set; }

            public int? DisputeType { get; set; }
        }
    }

    /// <summary>The buyer withdraws an open dispute: it becomes 5 (BUYER_CANCEL).</summary>
    public class CancelRefund4DistributionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string SubDistributionOrderId { get; set; }

        public long? DisputeId { get; set; }
    }

    public class CancelRefund4DistributionResponse
    {
        public int? StatusCode { get; set; }

        public CancelRefund4DistributionResponseBody Body { get; set; }
    }

    public class CancelRefund4DistributionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public CancelRefund4DistributionResponseBodyModel Model { get; set; }

        public class CancelRefund4DistributionResponseBodyModel
        {
            public int? DisputeStatus { get; set; }

            public int? DisputeType { get; set; }
        }
    }

    /// <summary>Reports the waybill of goods sent back for an open return-and-refund dispute (it becomes 3).</summary>
    public class SubmitReturnGoodLogistics4DistributionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string SubDistributionOrderId { get; set; }

        public long? DisputeId { get; set; }

        public string LogisticsNo { get; set; }

        /// <summary>The carrier's code.</summary>
        public string CpCode { get; set; }
    }

    public class SubmitReturnGoodLogistics4DistributionResponse
    {
        public int? StatusCode { get; set; }

        public SubmitReturnGoodLogistics4DistributionResponseBody Body { get; set; }
    }

    public class SubmitReturnGoodLogistics4DistributionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }
    }

    /// <summary>Asks for the latest dispute of a sub-order.</summary>
    public class QueryRefundApplicationDetail4DistributionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string SubDistributionOrderId { get; set; }
    }

    public class QueryRefundApplicationDetail4DistributionResponse
    {
        public int? StatusCode { get; set; }

        public QueryRefundApplicationDetail4DistributionResponseBody Body { get; set; }
    }

    public class QueryRefundApplicationDetail4DistributionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public QueryRefundApplicationDetail4DistributionResponseBodyModel Model { get; set; }

        public class QueryRefundApplicationDetail4DistributionResponseBodyModel
        {
            public int? DisputeStatus { get; set; }

            public int? DisputeType { get; set; }

            public int? OrderLogisticsStatus { get; set; }

            public int? ReturnGoodLogisticsStatus { get; set; }

            public string SellerRefuseReason { get; set; }

            /// <summary>The fee applied for, in cents.</summary>
            public long? RefundFee { get; set; }

            /// <summary>The fee refunded, in cents; only for a settled dispute.</summary>
            public long? RealRefundFee { get; set; }

            public string DisputeDesc { get; set; }

            public string SellerAgreeMsg { get; set; }

            public string SellerRefuseAgreementMessage { get; set; }

            public string DisputeCreateTime { get; set; }

            public string DisputeEndTime { get; set; }

            /// <summary>Where to send goods back; the Refunder* fields are set for return-and-refund disputes only.</summary>
            public string RefunderAddress { get; set; }

            public string RefunderName { get; set; }

            public string RefunderTel { get; set; }

            public string RefunderZipCode { get; set; }
        }
    }
}
