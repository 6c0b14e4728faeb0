// Stand-in for the LinkedMall OpenAPI SDK: the changing state of one stand-in mall (trades, orders, disputes, stock taken).
namespace AlibabaCloud.SDK.Linkedmall20220531.StandIn
{
    /// <summary>Everything the mall's calls have made; kept as JSON in the mall's state file.</summary>
    internal sealed class MallState
    {
        public List<TradeRecord> Trades { get; set; } = new();

        public List<DisputeRecord> Disputes { get; set; } = new();

        /// <summary>Units taken from stock by trades not closed, keyed by SKU id.</summary>
        public Dictionary<string, int> StockTaken { get; set; } = new();

        public int TakenOf(long skuId) => StockTaken.TryGetValue(skuId.ToString(), out var taken) ? taken : 0;

        public void Take(long skuId, int units)
        {
            var left = TakenOf(skuId) + units;
            if (left <= 0)
            {
                StockTaken.Remove(skuId.ToString());
            }
            else
            {
                StockTaken[skuId.ToString()] = left;
            }
        }

        public int StockLeft(CatalogueSku sku) => Math.Max(0, sku.Stock - TakenOf(sku.SkuId));

        public TradeRecord FindTrade(string distributorId, string tradeId) =>
            Trades.FirstOrDefault(t => t.DistributorId == distributorId && t.DistributionTradeId == tradeId);

        /// <summary>Finds a sub-order of the distributor with its main order and trade.</summary>
        public (TradeRecord Trade, MainOrderRecord Main, SubOrderRecord Sub) FindSubOrder(string distributorId, string subOrderId)
        {
            foreach (var trade in Trades.Where(t => t.DistributorId == distributorId))
            {
                foreach (var main in trade.MainOrders)
                {
                    var sub = main.SubOrders.FirstOrDefault(s => s.SubDistributionOrderId == subOrderId);
                    if (sub != null)
                    {
                        return (trade, main, sub);
                    }
                }
            }

            return (null, null, null);
        }

        /// <summary>A new 16-digit id used by no trade, main order or sub-order.</summary>
        public string NewOrderId()
        {
            var used = new HashSet<string>(Trades.SelectMany(t =>
                new[] { t.DistributionTradeId }
                    .Concat(t.MainOrders.Select(m => m.MainDistributionOrderId))
                    .Concat(t.MainOrders.SelectMany(m => m.SubOrders).Select(s => s.SubDistributionOrderId))));
            string id;
            do
            {
                id = Random.Shared.NextInt64(1_000_000_000_000_000, 10_000_000_000_000_000).ToString();
            }
            while (used.Contains(id));

            return id;
        }

        /// <summary>A new 16-digit dispute id used by no dispute.</summary>
        public long NewDisputeId()
        {
            long id;
            do
            {
                id = Random.Shared.NextInt64(1_000_000_000_000_000, 10_000_000_000_000_000);
            }
            while (Disputes.Any(d => d.DisputeId == id));

            return id;
        }
    }

    internal sealed class TradeRecord
    {
        public string DistributorId { get; set; }

        public string TenantId { get; set; }

        public string DistributionTradeId { get; set; }

        public string DistributionOutTradeId { get; set; }

        public string DistributionSupplierId { get; set; }

        public string BuyerId { get; set; }

        /// <summary>The DeliveryAddress JSON as sent.</summary>
        public string DeliveryAddress { get; set; }

        /// <summary>CREATED, FINISHED or CLOSED.</summary>
        public string Status { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime? FinishTime { get; set; }

        public DateTime? CloseTime { get; set; }

        public List<MainOrderRecord> MainOrders { get; set; } = new();

        public long Amount => MainOrders.Sum(m => m.Amount);
    }

    internal sealed class MainOrderRecord
    {
        public string MainDistributionOrderId { get; set; }

        /// <summary>WAIT_SELLER_SEND, TRADE_FINISHED or TRADE_CLOSED.</summary>
        public string OrderStatus { get; set; }

        /// <summary>NOT_SHIPPED.</summary>
        public string LogisticsStatus { get; set; }

        public DateTime CreateTime { get; set; }

        public List<SubOrderRecord> SubOrders { get; set; } = new();

        public long Amount => SubOrders.Sum(s => s.UnitPrice * s.Number);
    }

    internal sealed class SubOrderRecord
    {
        public string SubDistributionOrderId { get; set; }

        public string DistributionMallId { get; set; }

        public string ItemId { get; set; }

        public string ItemTitle { get; set; }

        public long SkuId { get; set; }

        public string SkuName { get; set; }

        public int Number { get; set; }

        /// <summary>In cents.</summary>
        public long UnitPrice { get; set; }

        public string OrderStatus { get; set; }

        public string LogisticsStatus { get; set; }
    }

    internal sealed class DisputeRecord
    {
        public long DisputeId { get; set; }

        public string DistributorId { get; set; }

        public string SubDistributionOrderId { get; set; }

        /// <summary>The claim type: 1 refund only, 3 return and refund.</summary>
        public int DisputeType { get; set; }

        /// <summary>See <see cref="DisputeStatuses"/>.</summary>
        public int DisputeStatus { get; set; }

        public int GoodsStatus { get; set; }

        public long ApplyRefundFee { get; set; }

        public int ApplyRefundCount { get; set; }

        public string ReasonTextId { get; set; }

        public string ReasonTips { get; set; }

        public string LeaveMessage { get; set; }

        public List<PictureRecord> Pictures { get; set; } = new();

        public DateTime CreateTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string LogisticsNo { get; set; }

        public string CpCode { get; set; }

        public int ReturnGoodLogisticsStatus { get; set; }

        public long? RealRefundFee { get; set; }

        public string SellerAgreeMsg { get; set; }

        public string SellerRefuseReason { get; set; }

        public string SellerRefuseAgreementMessage { get; set; }
    }

    internal sealed class PictureRecord
    {
        public string Picture { get; set; }

        public string Desc { get; set; }
    }

    /// <summary>The dispute status numbers (see the header of Models/Refunds.cs).</summary>
    internal static class DisputeStatuses
    {
        public const int WaitingSellerAgree = 1;
        public const int WaitingBuyerReturn = 2;
        public const int WaitingSellerConfirm = 3;
        public const int SellerRefuse = 4;
        public const int BuyerCancel = 5;
        public const int Settled = 6;
        public const int TradeNormalClose = 7;

        public static bool IsOpen(int status) =>
            status == WaitingSellerAgree || status == WaitingBuyerReturn || status == WaitingSellerConfirm;
    }
}
