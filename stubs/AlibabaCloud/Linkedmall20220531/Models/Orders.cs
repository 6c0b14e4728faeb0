// Stand-in for the LinkedMall OpenAPI SDK: request and response types of pricing, creating, paying, cancelling and listing distribution orders.
namespace AlibabaCloud.SDK.Linkedmall20220531.Models
{
    /// <summary>
    /// Prices a would-be order. DeliveryAddress is a JSON string
    /// {"divisionCode":"110105","townDivisionCode":"","fullName":"...","mobile":"...","addressDetail":"..."} whose
    /// divisionCode must be a county.
    /// </summary>
    public class RenderDistributionOrderRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DistributionSupplierId { get; set; }

        public string DeliveryAddress { get; set; }

        public string BuyerId { get; set; }

        public List<RenderDistributionOrderRequestItemInfoLists> ItemInfoLists { get; set; }

        public class RenderDistributionOrderRequestItemInfoLists
        {
            public string DistributionMallId { get; set; }

            public string LmItemId { get; set; }

            public string SkuId { get; set; }

            public int? Quantity { get; set; }
        }
    }

    public class RenderDistributionOrderResponse
    {
        public int? StatusCode { get; set; }

        public RenderDistributionOrderResponseBody Body { get; set; }
    }

    public class RenderDistributionOrderResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public RenderDistributionOrderResponseBodyModel Model { get; set; }

        public class RenderDistributionOrderResponseBodyModel
        {
            /// <summary>One entry holding all sellable lines (none when no line is sellable).</summary>
            public List<RenderDistributionOrderResponseBodyModelRenderOrderInfos> RenderOrderInfos { get; set; }

            public List<RenderDistributionOrderResponseBodyModelUnsellableRenderOrderInfos> UnsellableRenderOrderInfos { get; set; }

            public class RenderDistributionOrderResponseBodyModelRenderOrderInfos
            {
                public List<RenderDistributionOrderResponseBodyModelRenderOrderInfosItemInfos> ItemInfos { get; set; }

                public class RenderDistributionOrderResponseBodyModelRenderOrderInfosItemInfos
                {
                    public string ItemId { get; set; }

                    public long? SkuId { get; set; }

                    /// <summary>The unit price in cents.</summary>
                    public long? Price { get; set; }

                    public int? Quantity { get; set; }

                    public string ItemTitle { get; set; }
                }
            }

            public class RenderDistributionOrderResponseBodyModelUnsellableRenderOrderInfos
            {
                public string ItemId { get; set; }

                public long? SkuId { get; set; }

                public int? Quantity { get; set; }

                public string CanNotSellReason { get; set; }
            }
        }
    }

    /// <summary>
    /// Creates a trade (one main order, one sub-order per line) and takes the stock. The same
    /// DistributionOutTradeId again answers the trade made the first time.
    /// </summary>
    public class ApplyCreateDistributionOrderRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DistributionSupplierId { get; set; }

        public string DeliveryAddress { get; set; }

        public string BuyerId { get; set; }

        public string DistributionOutTradeId { get; set; }

        public List<ApplyCreateDistributionOrderRequestItemInfoLists> ItemInfoLists { get; set; }

        public class ApplyCreateDistributionOrderRequestItemInfoLists
        {
            public string DistributionMallId { get; set; }

            public string LmItemId { get; set; }

            public string SkuId { get; set; }

            public int? Quantity { get; set; }
        }
    }

    public class ApplyCreateDistributionOrderResponse
    {
        public int? StatusCode { get; set; }

        public ApplyCreateDistributionOrderResponseBody Body { get; set; }
    }

    public class ApplyCreateDistributionOrderResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        /// <summary>The distribution trade id.</summary>
        public string Model { get; set; }
    }

    /// <summary>Confirms the payment of a CREATED trade: the trade becomes FINISHED, its orders TRADE_FINISHED.</summary>
    public class ConfirmDisburse4DistributionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DistributionTradeId { get; set; }
    }

    public class ConfirmDisburse4DistributionResponse
    {
        public int? StatusCode { get; set; }

        public ConfirmDisburse4DistributionResponseBody Body { get; set; }
    }

    public class ConfirmDisburse4DistributionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }
    }

    /// <summary>Cancels a CREATED trade: it becomes CLOSED, its orders TRADE_CLOSED, and the stock is given back.</summary>
    public class CancelDistributionTradeRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public string DistributionTradeId { get; set; }
    }

    public class CancelDistributionTradeResponse
    {
        public int? StatusCode { get; set; }

        public CancelDistributionTradeResponseBody Body { get; set; }
    }

    public class CancelDistributionTradeResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }
    }

    /// <summary>
    /// Lists main orders. FilterOption is a JSON string
    /// {"orderStatus":"...","logisticsStatus":"...","orderList":["main order id", ...],"distributionTradeId":"..."};
    /// every given part filters. PageNumber counts from 1 (default 1), PageSize defaults to 20.
    /// </summary>
    public class QueryOrderList4DistributionRequest
    {
        public string TenantId { get; set; }

        public string DistributorId { get; set; }

        public int? PageNumber { get; set; }

        public int? PageSize { get; set; }

        public string FilterOption { get; set; }
    }

    public class QueryOrderList4DistributionResponse
    {
        public int? StatusCode { get; set; }

        public QueryOrderList4DistributionResponseBody Body { get; set; }
    }

    public class QueryOrderList4DistributionResponseBody
    {
        public bool? Success { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RequestId { get; set; }

        public QueryOrderList4DistributionResponseBodyModel Model { get; set; }

        public class QueryOrderList4DistributionResponseBodyModel
        {
            /// <summary>The number of matching main orders (all pages).</summary>
            public int? TotalCount { get; set; }

            public List<QueryOrderList4DistributionResponseBodyModelOrderList> OrderList { get; set; }

            public class QueryOrderList4DistributionResponseBodyModelOrderList
            {
                public string DistributionTradeId { get; set; }

                public string MainDistributionOrderId { get; set; }

                /// <summary>WAIT_SELLER_SEND, TRADE_FINISHED or TRADE_CLOSED.</summary>
                public string OrderStatus { get; set; }

                /// <summary>NOT_SHIPPED (the stand-in ships nothing).</summary>
                public string LogisticsStatus { get; set; }

                /// <summary>"yyyy-MM-dd HH:mm:ss".</summary>
                public string CreateDate { get; set; }

                /// <summary>The sum of unit price × number of the sub-orders, in cents.</summary>
                public long? OrderAmount { get; set; }

                public List<QueryOrderList4DistributionResponseBodyModelOrderListSubOrderList> SubOrderList { get; set; }

                public class QueryOrderList4DistributionResponseBodyModelOrderListSubOrderList
                {
                    public string SubDistributionOrderId { get; set; }

                    public string ItemId { get; set; }

                    public string ItemTitle { get; set; }

                    public string SkuId { get; set; }

                    public string SkuName { get; set; }

                    public string OrderStatus { get; set; }

                    public string LogisticsStatus { get; set; }

                    public int? Number { get; set; }

                    /// <summary>The unit price in cents.</summary>
                    public long? ItemPrice { get; set; }
                }
            }
        }
    }
}
