// Stand-in for the LinkedMall OpenAPI SDK: request and response types of the division (region code) look-up.
namespace AlibabaCloud.SDK.Linkedmall20220531.Models
{
    /// <summary>Asks for the direct children of a division; "1" is the root (its children are the provinces).</summary>
    public class QueryChildDivisionCodeByIdRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DivisionCode { get; set; }
    }

    public class QueryChildDivisionCodeByIdResponse
    {
        public int? StatusCode { get; set; }

        public QueryChildDivisionCodeByIdResponseBody Body { get; set; }
    }

    public class QueryChildDivisionCodeByIdResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public QueryChildDivisionCodeByIdResponseBodyModel Model { get; set; }

        public class QueryChildDivisionCodeByIdResponseBodyModel
        {
            /// <summary>The children of the asked division; empty for an unknown code or a county.</summary>
            public List<QueryChildDivisionCodeByIdResponseBodyModelDivisionList> DivisionList { get; set; }

            public class QueryChildDivisionCodeByIdResponseBodyModelDivisionList
            {
                public string DivisionName { get; set; }

                public long? DivisionCode { get; set; }
            }
        }
    }
}
