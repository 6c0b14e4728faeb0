// Stand-in for the LinkedMall OpenAPI SDK: request and response types of the distribution bill detail.
namespace AlibabaCloud.SDK.Linkedmall20220531.Models
{
    /// <summary>
    /// Asks for the bill lines of the distributor: one per finished trade. BillPeriod (yyyyMM) and BillId ("B" +
    /// yyyyMM) filter when given; PageNumber counts from 1 (default 1), PageSize defaults to 20.
    /// </summary>
    public class QueryDistributionBillDetailRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DistributionMallId { get; set; }

        public int? PageNumber { get; set; }

        public int? PageSize { get; set; }

        public string BillPeriod { get; set; }

        public string BillId { get; set; }
    }

    public class QueryDistributionBillDetailResponse
    {
        public int? StatusCode { get; set; }

        public QueryDistributionBillDetailResponseBody Body { get; set; }
    }

    public class QueryDistributionBillDetailResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public QueryDistributionBillDetailResponseBodyModel Model { get; set; }

        public class QueryDistributionBillDetailResponseBodyModel
        {
            /// <summary>The number of matching bill lines (all pages).</summary>
            public int? Total { get; set; }

            /// <summary>
            /// The bill lines of the page, each a JSON object as a string:
            /// {"billId":"B202501","billPeriod":"202501","distributionTradeId":"...","amount":1999} (amount in cents).
            /// </summary>
            public List<string> Data { get; set; }
        }
    }
}
