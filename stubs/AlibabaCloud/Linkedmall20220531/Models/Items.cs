// Stand-in for the LinkedMall OpenAPI SDK: request and response types of the item look-ups and the category model.
namespace AlibabaCloud.SDK.Linkedmall20220531.Models
{
    /// <summary>Asks for one catalogue item with its SKUs and each SKU's stock left.</summary>
    public class QueryItemDetailWithDivisionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DistributionMallId { get; set; }

        public string LmItemId { get; set; }
    }

    public class QueryItemDetailWithDivisionResponse
    {
        public int? StatusCode { get; set; }

        public QueryItemDetailWithDivisionResponseBody Body { get; set; }
    }

    public class QueryItemDetailWithDivisionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public QueryItemDetailWithDivisionResponseBodyModel Model { get; set; }

        public class QueryItemDetailWithDivisionResponseBodyModel
        {
            public string LmItemId { get; set; }

            public string ItemTitle { get; set; }

            /// <summary>The item kind, e.g. "entity", "aliComBenifit", "movieTicket".</summary>
            public string LmItemCategory { get; set; }

            public List<QueryItemDetailWithDivisionResponseBodyModelSkuModels> SkuModels { get; set; }

            public class QueryItemDetailWithDivisionResponseBodyModelSkuModels
            {
                public long? SkuId { get; set; }

                public string SkuTitle { get; set; }

                /// <summary>A protocol-relative picture URL ("//host/path").</summary>
                public string SkuPicUrl { get; set; }

                /// <summary>The unit price in cents.</summary>
                public long? PriceCent { get; set; }

                /// <summary>The stock left.</summary>
                public int? Quantity { get; set; }

                /// <summary>1 = on sale, 0 = off sale.</summary>
                public int? Status { get; set; }
            }
        }
    }

    /// <summary>Asks for a page of the catalogue items; PageNumber counts from 1 (default 1), PageSize defaults to 20.</summary>
    public class ListDistributionItemWithoutCacheRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DistributionMallId { get; set; }

        public int? PageNumber { get; set; }

        public int? PageSize { get; set; }
    }

    public class ListDistributionItemWithoutCacheResponse
    {
        public int? StatusCode { get; set; }

        public ListDistributionItemWithoutCacheResponseBody Body { get; set; }
    }

    public class ListDistributionItemWithoutCacheResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        /// <summary>The items of the page.</summary>
        public List<ListDistributionItemWithoutCacheResponseBodyModel> Model { get; set; }

        /// <summary>The number of catalogue items (all pages).</summary>
        public int? TotalCount { get; set; }

        public class ListDistributionItemWithoutCacheResponseBodyModel
        {
            public string LmItemId { get; set; }

            public string ItemTitle { get; set; }

            public string LmItemCategory { get; set; }
        }
    }

    /// <summary>The answer shape of a mall category list (no client method asks for it in the stand-in).</summary>
    public class QueryMallCategoryListResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public List<QueryMallCategoryListResponseBodyModel> Model { get; set; }

        /// <summary>One category; ParentId 0 marks a top-level category. Not sealed: callers may derive from it.</summary>
        public class QueryMallCategoryListResponseBodyModel
        {
            public long? CategoryId { get; set; }

            public string Name { get; set; }

            public long? ParentId { get; set; }
        }
    }
}
