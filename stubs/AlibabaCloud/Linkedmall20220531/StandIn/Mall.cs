// Stand-in for the LinkedMall OpenAPI SDK: the rules of the stand-in mall (pricing, trades, orders, refunds, bills) applied to its state.
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.ApplyRefund4DistributionResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.CancelRefund4DistributionResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.InitApplyRefund4DistributionResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.ListDistributionItemWithoutCacheResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.QueryChildDivisionCodeByIdResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.QueryDistributionBillDetailResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.QueryItemDetailWithDivisionResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.QueryOrderList4DistributionResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.QueryRefundApplicationDetail4DistributionResponseBody;
using static AlibabaCloud.SDK.Linkedmall20220531.Models.RenderDistributionOrderResponseBody;

namespace AlibabaCloud.SDK.Linkedmall20220531.StandIn
{
    /// <summary>
    /// The mall's rules. Each method checks a request against the catalogue and the state, changes the state where
    /// the call does, and answers an outcome (a refusal leaves the state as it was: the store saves successes only).
    /// Trades and disputes belong to the DistributorId that made them; other distributors do not see them.
    /// </summary>
    internal sealed class Mall
    {
        public const string TradeCreated = "CREATED";
        public const string TradeFinished = "FINISHED";
        public const string TradeClosed = "CLOSED";
        public const string OrderWaitSellerSend = "WAIT_SELLER_SEND";
        public const string OrderTradeFinished = "TRADE_FINISHED";
        public const string OrderTradeClosed = "TRADE_CLOSED";
        public const string LogisticsNotShipped = "NOT_SHIPPED";
        public const int ClaimRefundOnly = 1;
        public const int ClaimReturnAndRefund = 3;
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private const int DefaultPageSize = 20;

        private readonly Catalogue _catalogue;

        public Mall(Catalogue catalogue)
        {
            _catalogue = catalogue;
        }

        // ---- 1. divisions ----

        public Outcome<QueryChildDivisionCodeByIdResponseBodyModel> ChildDivisions(QueryChildDivisionCodeByIdRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.DivisionCode))
            {
                return Outcome<QueryChildDivisionCodeByIdResponseBodyModel>.Fail("PARAM_ERROR", "DivisionCode is required.");
            }

            var division = _catalogue.FindDivision(request.DivisionCode);
            var children = division?.Children ?? new List<CatalogueDivision>();
            return Outcome<QueryChildDivisionCodeByIdResponseBodyModel>.Ok(new QueryChildDivisionCodeByIdResponseBodyModel
            {
                DivisionList = children
                    .Select(c => new QueryChildDivisionCodeByIdResponseBodyModel.QueryChildDivisionCodeByIdResponseBodyModelDivisionList
                    {
                        DivisionName = c.Name,
                        DivisionCode = long.Parse(c.Code),
                    })
                    .ToList(),
            });
        }

        // ---- 2. render ----

        public Outcome<RenderDistributionOrderResponseBodyModel> Render(MallState state, RenderDistributionOrderRequest request)
        {
            var lines = (request.ItemInfoLists ?? new List<RenderDistributionOrderRequest.RenderDistributionOrderRequestItemInfoLists>())
                .Select(l => new OrderLine(l?.DistributionMallId, l?.LmItemId, l?.SkuId, l?.Quantity))
                .ToList();
            var refusal = CheckOrderRequest(lines, request.DeliveryAddress);
            if (refusal != null)
            {
                return Outcome<RenderDistributionOrderResponseBodyModel>.Fail(refusal.Code, refusal.Message);
            }

            CheckLines(state, lines);
            var sellable = lines.Where(l => l.Reason == null).ToList();
            var model = new RenderDistributionOrderResponseBodyModel
            {
                RenderOrderInfos = new List<RenderDistributionOrderResponseBodyModel.RenderDistributionOrderResponseBodyModelRenderOrderInfos>(),
                UnsellableRenderOrderInfos = lines
                    .Where(l => l.Reason != null)
                    .Select(l => new RenderDistributionOrderResponseBodyModel.RenderDistributionOrderResponseBodyModelUnsellableRenderOrderInfos
                    {
                        ItemId = l.LmItemId,
                        SkuId = l.ParsedSkuId,
                        Quantity = l.Quantity,
                        CanNotSellReason = l.Reason,
                    })
                    .ToList(),
            };
            if (sellable.Count > 0)
            {
                model.RenderOrderInfos.Add(new RenderDistributionOrderResponseBodyModel.RenderDistributionOrderResponseBodyModelRenderOrderInfos
                {
                    ItemInfos = sellable
                        .Select(l => new RenderDistributionOrderResponseBodyModel.RenderDistributionOrderResponseBodyModelRenderOrderInfos.RenderDistributionOrderResponseBodyModelRenderOrderInfosItemInfos
                        {
                            ItemId = l.Item.LmItemId,
                            SkuId = l.Sku.SkuId,
                            Price = l.Sku.PriceCent,
                            Quantity = l.Quantity,
                            ItemTitle = l.Item.Title,
                        })
                        .ToList(),
                });
            }

            return Outcome<RenderDistributionOrderResponseBodyModel>.Ok(model);
        }

        // ---- 3. create ----

        public Outcome<string> ApplyCreate(MallState state, ApplyCreateDistributionOrderRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.DistributionOutTradeId))
            {
                return Outcome<string>.Fail("PARAM_ERROR", "DistributionOutTradeId is required.");
            }

            var outTradeId = request.DistributionOutTradeId.Trim();
            var earlier = state.Trades.FirstOrDefault(t => t.DistributorId == request.DistributorId && t.DistributionOutTradeId == outTradeId);
            if (earlier != null)
            {
                return Outcome<string>.Ok(earlier.DistributionTradeId);
            }

            var lines = (request.ItemInfoLists ?? new List<ApplyCreateDistributionOrderRequest.ApplyCreateDistributionOrderRequestItemInfoLists>())
                .Select(l => new OrderLine(l?.DistributionMallId, l?.LmItemId, l?.SkuId, l?.Quantity))
                .ToList();
            var refusal = CheckOrderRequest(lines, request.DeliveryAddress);
            if (refusal != null)
            {
                return Outcome<string>.Fail(refusal.Code, refusal.Message);
            }

            CheckLines(state, lines);
            var unsellable = lines.Where(l => l.Reason != null).ToList();
            if (unsellable.Count > 0)
            {
                var why = string.Join("; ", unsellable.Select(l => $"item {l.LmItemId} sku {l.SkuId} × {l.Quantity}: {l.Reason}"));
                return Outcome<string>.Fail("ITEM_UNSELLABLE", $"{unsellable.Count} of {lines.Count} lines cannot be sold: {why}");
            }

            // CreateTime, and later FinishTime, CloseTime and EndTime, come from this machine's
            // local clock rather than from the platform, so they follow the host's time zone.
            var now = DateTime.Now;
            var trade = new TradeRecord
            {
                DistributorId = request.DistributorId,
                TenantId = request.TenantId,
                DistributionTradeId = state.NewOrderId(),
                DistributionOutTradeId = outTradeId,
                DistributionSupplierId = request.DistributionSupplierId,
                BuyerId = request.BuyerId,
                DeliveryAddress = request.DeliveryAddress,
                Status = TradeCreated,
                CreateTime = now,
            };
            state.Trades.Add(trade);
            var main = new MainOrderRecord
            {
                MainDistributionOrderId = state.NewOrderId(),
                OrderStatus = OrderWaitSellerSend,
                LogisticsStatus = LogisticsNotShipped,
                CreateTime = now,
            };
            trade.MainOrders.Add(main);
            foreach (var line in lines)
            {
                main.SubOrders.Add(new SubOrderRecord
                {
                    SubDistributionOrderId = state.NewOrderId(),
                    DistributionMallId = line.DistributionMallId,
                    ItemId = line.Item.LmItemId,
                    ItemTitle = line.Item.Title,
                    SkuId = line.Sku.SkuId,
                    SkuName = line.Sku.Title,
                    Number = line.Quantity.Value,
                    UnitPrice = line.Sku.PriceCent,
                    OrderStatus = OrderWaitSellerSend,
                    LogisticsStatus = LogisticsNotShipped,
                });
                state.Take(line.Sku.SkuId, line.Quantity.Value);
            }

            return Outcome<string>.Ok(trade.DistributionTradeId);
        }

        // ---- 4. confirm ----

        public Outcome<NoModel> ConfirmDisburse(MallState state, ConfirmDisburse4DistributionRequest request)
        {
            var (trade, refusal) = FindCreatedTrade(state, request.DistributorId, request.DistributionTradeId);
            if (refusal != null)
            {
                return Outcome<NoModel>.Fail(refusal.Code, refusal.Message);
            }

            trade.Status = TradeFinished;
            trade.FinishTime = DateTime.Now;
            SetOrderStatus(trade, OrderTradeFinished);
            return Outcome<NoModel>.Ok(NoModel.Value);
        }

        // ---- 11. cancel trade ----

        public Outcome<NoModel> CancelTrade(MallState state, CancelDistributionTradeRequest request)
        {
            var (trade, refusal) = FindCreatedTrade(state, request.DistributorId, request.DistributionTradeId);
            if (refusal != null)
            {
                return Outcome<NoModel>.Fail(refusal.Code, refusal.Message);
            }

            trade.Status = TradeClosed;
            trade.CloseTime = DateTime.Now;
            SetOrderStatus(trade, OrderTradeClosed);
            foreach (var sub in trade.MainOrders.SelectMany(m => m.SubOrders))
            {
                state.Take(sub.SkuId, -sub.Number);
            }

            return Outcome<NoModel>.Ok(NoModel.Value);
        }

        // ---- 5. init refund ----

        public Outcome<InitApplyRefund4DistributionResponseBodyModel> InitRefund(MallState state, InitApplyRefund4DistributionRequest request)
        {
            var (found, refusal) = FindRefundable(state, request.DistributorId, request.SubDistributionOrderId, request.BizClaimType, request.GoodsStatus);
            if (refusal != null)
            {
                return Outcome<InitApplyRefund4DistributionResponseBodyModel>.Fail(refusal.Code, refusal.Message);
            }

            return Outcome<InitApplyRefund4DistributionResponseBodyModel>.Ok(new InitApplyRefund4DistributionResponseBodyModel
            {
                RefundReasonList = _catalogue.ReasonsOf(request.BizClaimType.Value)
                    .Select(r => new InitApplyRefund4DistributionResponseBodyModel.InitApplyRefund4DistributionResponseBodyModelRefundReasonList
                    {
                        ReasonTextId = r.ReasonTextId,
                        ReasonTips = r.ReasonTips,
                        ProofRequired = r.ProofRequired,
                        RefundDescRequired = r.RefundDescRequired,
                    })
                    .ToList(),
                MaxRefundFeeData = new InitApplyRefund4DistributionResponseBodyModel.InitApplyRefund4DistributionResponseBodyModelMaxRefundFeeData
                {
                    MinRefundFee = 0,
                    MaxRefundFee = found.Sub.UnitPrice * found.Sub.Number,
                },
                MainOrderRefund = found.Main.SubOrders.Count == 1,
            });
        }

        // ---- 6. apply refund ----

        public Outcome<ApplyRefund4DistributionResponseBodyModel> ApplyRefund(MallState state, ApplyRefund4DistributionRequest request)
        {
            var (found, refusal) = FindRefundable(state, request.DistributorId, request.SubDistributionOrderId, request.BizClaimType, request.GoodsStatus);
            refusal ??= CheckRefundApplication(state, request, found.Sub);
            if (refusal != null)
            {
                return Outcome<ApplyRefund4DistributionResponseBodyModel>.Fail(refusal.Code, refusal.Message);
            }

            var reason = _catalogue.ReasonsOf(request.BizClaimType.Value)
                .First(r => long.TryParse(r.ReasonTextId, out var id) && id == request.ApplyReasonTextId);
            var dispute = new DisputeRecord
            {
                DisputeId = state.NewDisputeId(),
                DistributorId = request.DistributorId,
                SubDistributionOrderId = found.Sub.SubDistributionOrderId,
                DisputeType = request.BizClaimType.Value,
                DisputeStatus = DisputeStatuses.WaitingSellerAgree,
                GoodsStatus = request.GoodsStatus.Value,
                ApplyRefundFee = request.ApplyRefundFee.Value,
                ApplyRefundCount = request.ApplyRefundCount.Value,
                ReasonTextId = reason.ReasonTextId,
                ReasonTips = reason.ReasonTips,
                LeaveMessage = string.IsNullOrWhiteSpace(request.LeaveMessage) ? null : request.LeaveMessage.Trim(),
                Pictures = Pictures(request)
                    .Select(p => new PictureRecord { Picture = p.Picture.Trim(), Desc = p.Desc })
                    .ToList(),
                CreateTime = DateTime.Now,
            };
            state.Disputes.Add(dispute);
            return Outcome<ApplyRefund4DistributionResponseBodyModel>.Ok(new ApplyRefund4DistributionResponseBodyModel
            {
                DisputeId = dispute.DisputeId,
                DisputeStatus = dispute.DisputeStatus,
                DisputeType = dispute.DisputeType,
            });
        }

        // ---- 7. cancel refund ----

        public Outcome<CancelRefund4DistributionResponseBodyModel> CancelRefund(MallState state, CancelRefund4DistributionRequest request)
        {
            var (dispute, refusal) = FindOpenDispute(state, request.DistributorId, request.SubDistributionOrderId, request.DisputeId);
            if (refusal != null)
            {
                return Outcome<CancelRefund4DistributionResponseBodyModel>.Fail(refusal.Code, refusal.Message);
            }

            dispute.DisputeStatus = DisputeStatuses.BuyerCancel;
            dispute.EndTime = DateTime.Now;
            return Outcome<CancelRefund4DistributionResponseBodyModel>.Ok(new CancelRefund4DistributionResponseBodyModel
            {
                DisputeStatus = dispute.DisputeStatus,
                DisputeType = dispute.DisputeType,
            });
        }

        // ---- 8. return logistics ----

        public Outcome<NoModel> SubmitReturnLogistics(MallState state, SubmitReturnGoodLogistics4DistributionRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.LogisticsNo) || string.IsNullOrWhiteSpace(request.CpCode))
            {
                return Outcome<NoModel>.Fail("PARAM_ERROR", "LogisticsNo and CpCode are required.");
            }

            var (dispute, refusal) = FindOpenDispute(state, request.DistributorId, request.SubDistributionOrderId, request.DisputeId);
            if (refusal == null && dispute.DisputeType != ClaimReturnAndRefund)
            {
                refusal = new Refusal("DISPUTE_TYPE_ERROR",
                    $"Dispute {dispute.DisputeId} is of claim type {dispute.DisputeType} (refund only); goods are sent back for claim type 3 only.");
            }

            if (refusal != null)
            {
                return Outcome<NoModel>.Fail(refusal.Code, refusal.Message);
            }

            dispute.LogisticsNo = request.LogisticsNo.Trim();
            dispute.CpCode = request.CpCode.Trim();
            // Mall itself never agrees to, refuses or settles a dispute, so after return logistics
            // a dispute waits at WaitingSellerConfirm until it is cancelled. On the platform the
            // seller moves it on, and only then would RefundDetail show a SellerAgreeMsg or a
            // RealRefundFee.
            dispute.DisputeStatus = DisputeStatuses.WaitingSellerConfirm;
            dispute.ReturnGoodLogisticsStatus = 1;
            return Outcome<NoModel>.Ok(NoModel.Value);
        }

        // ---- 9. order list ----

        public Outcome<QueryOrderList4DistributionResponseBodyModel> QueryOrders(MallState state, QueryOrderList4DistributionRequest request)
        {
            var (page, refusal) = Paging(request.PageNumber, request.PageSize);
            if (refusal != null)
            {
                return Outcome<QueryOrderList4DistributionResponseBodyModel>.Fail(refusal.Code, refusal.Message);
            }

            JObject filter;
            if (string.IsNullOrWhiteSpace(request.FilterOption))
            {
                filter = new JObject();
            }
            else
            {
                try
                {
                    filter = JObject.Parse(request.FilterOption);
                }
                catch (JsonReaderException ex)
                {
                    return Outcome<QueryOrderList4DistributionResponseBodyModel>.Fail("PARAM_ERROR", $"FilterOption is not a JSON object: {ex.Message}");
                }
            }

            var tradeId = TextOf(filter["distributionTradeId"]);
            var orderStatus = TextOf(filter["orderStatus"]);
            var logisticsStatus = TextOf(filter["logisticsStatus"]);
            var orderIds = filter["orderList"] switch
            {
                JArray array => array.Select(TextOf).Where(id => id != null).ToHashSet(),
                JValue single when TextOf(single) != null => new HashSet<string> { TextOf(single) },
                _ => null,
            };

            var matches = state.Trades
                .Where(t => t.DistributorId == request.DistributorId)
                .Where(t => tradeId == null || t.DistributionTradeId == tradeId)
                .SelectMany(t => t.MainOrders.Select(m => (Trade: t, Main: m)))
                .Where(x => orderIds == null || orderIds.Contains(x.Main.MainDistributionOrderId))
                .Where(x => orderStatus == null || string.Equals(x.Main.OrderStatus, orderStatus, StringComparison.OrdinalIgnoreCase))
                .Where(x => logisticsStatus == null || string.Equals(x.Main.LogisticsStatus, logisticsStatus, StringComparison.OrdinalIgnoreCase))
                .Reverse()
                .ToList();

            return Outcome<QueryOrderList4DistributionResponseBodyModel>.Ok(new QueryOrderList4DistributionResponseBodyModel
            {
                TotalCount = matches.Count,
                OrderList = matches
                    .Skip((page.Number - 1) * page.Size)
                    .Take(page.Size)
                    .Select(x => new QueryOrderList4DistributionResponseBodyModel.QueryOrderList4DistributionResponseBodyModelOrderList
                    {
                        DistributionTradeId = x.Trade.DistributionTradeId,
                        MainDistributionOrderId = x.Main.MainDistributionOrderId,
                        OrderStatus = x.Main.OrderStatus,
                        LogisticsStatus = x.Main.LogisticsStatus,
                        CreateDate = x.Main.CreateTime.ToString(DateFormat),
                        OrderAmount = x.Main.Amount,
                        SubOrderList = x.Main.SubOrders
                            .Select(s => new QueryOrderList4DistributionResponseBodyModel.QueryOrderList4DistributionResponseBodyModelOrderList.QueryOrderList4DistributionResponseBodyModelOrderListSubOrderList
                            {
                                SubDistributionOrderId = s.SubDistributionOrderId,
                                ItemId = s.ItemId,
                                ItemTitle = s.ItemTitle,
                                SkuId = s.SkuId.ToString(),
                                SkuName = s.SkuName,
                                OrderStatus = s.OrderStatus,
                                LogisticsStatus = s.LogisticsStatus,
                                Number = s.Number,
                                ItemPrice = s.UnitPrice,
                            })
                            .ToList(),
                    })
                    .ToList(),
            });
        }

        // ---- 10. refund detail ----

        public Outcome<QueryRefundApplicationDetail4DistributionResponseBodyModel> RefundDetail(MallState state, QueryRefundApplicationDetail4DistributionRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.SubDistributionOrderId))
            {
                return Outcome<QueryRefundApplicationDetail4DistributionResponseBodyModel>.Fail("PARAM_ERROR", "SubDistributionOrderId is required.");
            }

            var subOrderId = request.SubDistributionOrderId.Trim();
            var found = state.FindSubOrder(request.DistributorId, subOrderId);
            var dispute = found.Sub == null
                ? null
                : state.Disputes.LastOrDefault(d => d.DistributorId == request.DistributorId && d.SubDistributionOrderId == subOrderId);
            if (dispute == null)
            {
                var why = found.Sub == null ? "the distributor has no such sub-order" : "no refund was applied for on it";
                return Outcome<QueryRefundApplicationDetail4DistributionResponseBodyModel>.Fail("DISPUTE_NOT_EXIST", $"Sub-order {subOrderId} has no dispute: {why}.");
            }

            var returnsGoods = dispute.DisputeType == ClaimReturnAndRefund;
            var returnAddress = returnsGoods ? _catalogue.ReturnAddress : null;
            // Mall never sets a logistics status other than NOT_SHIPPED, so OrderLogisticsStatus
            // is 1 for every sub-order it created. On the platform this value follows the seller's
            // shipping.
            return Outcome<QueryRefundApplicationDetail4DistributionResponseBodyModel>.Ok(new QueryRefundApplicationDetail4DistributionResponseBodyModel
            {
                DisputeStatus = dispute.DisputeStatus,
                DisputeType = dispute.DisputeType,
                OrderLogisticsStatus = OrderLogisticsNumber(found.Sub.LogisticsStatus),
                ReturnGoodLogisticsStatus = dispute.ReturnGoodLogisticsStatus,
                SellerRefuseReason = dispute.SellerRefuseReason,
                RefundFee = dispute.ApplyRefundFee,
                RealRefundFee = dispute.DisputeStatus == DisputeStatuses.Settled ? dispute.RealRefundFee ?? dispute.ApplyRefundFee : null,
                DisputeDesc = dispute.LeaveMessage,
                SellerAgreeMsg = dispute.SellerAgreeMsg,
                SellerRefuseAgreementMessage = dispute.SellerRefuseAgreementMessage,
                DisputeCreateTime = dispute.CreateTime.ToString(DateFormat),
                DisputeEndTime = dispute.EndTime?.ToString(DateFormat),
                RefunderAddress = returnAddress?.Address,
                RefunderName = returnAddress?.Name,
                RefunderTel = returnAddress?.Tel,
                RefunderZipCode = returnAddress?.ZipCode,
            });
        }

        // ---- 12. item detail ----

        public Outcome<QueryItemDetailWithDivisionResponseBodyModel> ItemDetail(MallState state, QueryItemDetailWithDivisionRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.LmItemId))
            {
                return Outcome<QueryItemDetailWithDivisionResponseBodyModel>.Fail("PARAM_ERROR", "LmItemId is required.");
            }

            // The request's division is never read, so every region sees the same SKUs, prices and
            // stock here, while the platform answers this call for the division given.
            var item = _catalogue.FindItem(request.LmItemId);
            if (item == null)
            {
                return Outcome<QueryItemDetailWithDivisionResponseBodyModel>.Fail("ITEM_NOT_EXIST", $"The mall has no item {request.LmItemId}.");
            }

            return Outcome<QueryItemDetailWithDivisionResponseBodyModel>.Ok(new QueryItemDetailWithDivisionResponseBodyModel
            {
                LmItemId = item.LmItemId,
                ItemTitle = item.Title,
                LmItemCategory = item.Category,
                SkuModels = item.Skus
                    .Select(s => new QueryItemDetailWithDivisionResponseBodyModel.QueryItemDetailWithDivisionResponseBodyModelSkuModels
                    {
                        SkuId = s.SkuId,
                        SkuTitle = s.Title,
                        SkuPicUrl = s.PicUrl,
                        PriceCent = s.PriceCent,
                        Quantity = state.StockLeft(s),
                        Status = s.Status,
                    })
                    .ToList(),
            });
        }

        // ---- 13. item list ----

        public Outcome<ItemPage> ListItems(ListDistributionItemWithoutCacheRequest request)
        {
            var (page, refusal) = Paging(request.PageNumber, request.PageSize);
            if (refusal != null)
            {
                return Outcome<ItemPage>.Fail(refusal.Code, refusal.Message);
            }

            return Outcome<ItemPage>.Ok(new ItemPage
            {
                TotalCount = _catalogue.Items.Count,
                Items = _catalogue.Items
                    .Skip((page.Number - 1) * page.Size)
                    .Take(page.Size)
                    .Select(i => new ListDistributionItemWithoutCacheResponseBodyModel
                    {
                        LmItemId = i.LmItemId,
                        ItemTitle = i.Title,
                        LmItemCategory = i.Category,
                    })
                    .ToList(),
            });
        }

        // ---- 14. bill detail ----

        public Outcome<QueryDistributionBillDetailResponseBodyModel> BillDetail(MallState state, QueryDistributionBillDetailRequest request)
        {
            var (page, refusal) = Paging(request.PageNumber, request.PageSize);
            if (refusal != null)
            {
                return Outcome<QueryDistributionBillDetailResponseBodyModel>.Fail(refusal.Code, refusal.Message);
            }

            var period = string.IsNullOrWhiteSpace(request.BillPeriod) ? null : request.BillPeriod.Trim();
            var billId = string.IsNullOrWhiteSpace(request.BillId) ? null : request.BillId.Trim();
            // Bills here are built at query time from the distributor's FINISHED trades rather
            // than taken from the platform's settlement. There is one bill per calendar month of
            // FinishTime, with billId "B" plus yyyyMM, and each Data entry is a compact JSON
            // string holding billId, billPeriod, distributionTradeId and amount.
            var lines = state.Trades
                .Where(t => t.DistributorId == request.DistributorId && t.Status == TradeFinished && t.FinishTime.HasValue)
                .OrderBy(t => t.FinishTime.Value)
                .Select(t => new
                {
                    BillId = "B" + t.FinishTime.Value.ToString("yyyyMM"),
                    BillPeriod = t.FinishTime.Value.ToString("yyyyMM"),
                    Trade = t,
                })
                .Where(l => period == null || l.BillPeriod == period)
                .Where(l => billId == null || l.BillId == billId)
                .ToList();

            return Outcome<QueryDistributionBillDetailResponseBodyModel>.Ok(new QueryDistributionBillDetailResponseBodyModel
            {
                Total = lines.Count,
                Data = lines
                    .Skip((page.Number - 1) * page.Size)
                    .Take(page.Size)
                    .Select(l => new JObject
                    {
                        ["billId"] = l.BillId,
                        ["billPeriod"] = l.BillPeriod,
                        ["distributionTradeId"] = l.Trade.DistributionTradeId,
                        ["amount"] = l.Trade.Amount,
                    }.ToString(Formatting.None))
                    .ToList(),
            });
        }

        // ---- shared checks ----

        private Refusal CheckOrderRequest(List<OrderLine> lines, string deliveryAddress)
        {
            if (lines.Count == 0)
            {
                return new Refusal("PARAM_ERROR", "ItemInfoLists needs at least one line.");
            }

            if (lines.Any(l => l.IsNull))
            {
                return new Refusal("PARAM_ERROR", "ItemInfoLists has an empty line.");
            }

            if (string.IsNullOrWhiteSpace(deliveryAddress))
            {
                return new Refusal("ADDRESS_ERROR", "DeliveryAddress is required.");
            }

            JObject address;
            try
            {
                address = JObject.Parse(deliveryAddress);
            }
            catch (JsonReaderException ex)
            {
                return new Refusal("ADDRESS_ERROR", $"DeliveryAddress is not a JSON object: {ex.Message}");
            }

            var divisionCode = TextOf(address["divisionCode"]);
            if (divisionCode == null)
            {
                return new Refusal("ADDRESS_ERROR", "DeliveryAddress has no divisionCode.");
            }

            var division = _catalogue.FindDivision(divisionCode);
            if (division == null)
            {
                return new Refusal("ADDRESS_ERROR", $"DeliveryAddress divisionCode {divisionCode} is not a known division.");
            }

            if (!division.IsCounty)
            {
                return new Refusal("ADDRESS_ERROR", $"DeliveryAddress divisionCode {divisionCode} ({division.Name}) is not a county; deliveries go to a county.");
            }

            return null;
        }

        /// <summary>Sets each line's catalogue item and SKU, or the reason it cannot be sold.</summary>
        private void CheckLines(MallState state, List<OrderLine> lines)
        {
            // Stock left is the catalogue Stock less what the trades in this mall's state file
            // took, not the platform's live stock. Lines for the same SKU add up within one
            // request: with 5 left, lines of 3 and 3 let the first through, and the second gets
            // the stock reason with "stock left 2" (5 minus the 3 already wanted).
            var wanted = new Dictionary<long, int>();
            foreach (var line in lines)
            {
                line.Item = _catalogue.FindItem(line.LmItemId);
                line.ParsedSkuId = long.TryParse(line.SkuId?.Trim(), out var skuId) ? skuId : null;
                line.Sku = line.Item != null && line.ParsedSkuId.HasValue ? line.Item.FindSku(line.ParsedSkuId.Value) : null;
                if (line.Item == null)
                {
                    line.Reason = $"商品不存在 (item {line.LmItemId})";
                }
                else if (line.Sku == null)
                {
                    line.Reason = $"SKU不存在 (sku {line.SkuId} of item {line.LmItemId})";
                }
                else if (line.Sku.Status != 1)
                {
                    line.Reason = "商品已下架";
                }
                else if (!line.Quantity.HasValue || line.Quantity.Value < 1)
                {
                    line.Reason = "购买数量必须大于0";
                }
                else
                {
                    var before = wanted.GetValueOrDefault(line.Sku.SkuId);
                    var left = state.StockLeft(line.Sku);
                    if (before + line.Quantity.Value > left)
                    {
                        line.Reason = $"库存不足 (stock left {Math.Max(0, left - before)})";
                    }
                    else
                    {
                        wanted[line.Sku.SkuId] = before + line.Quantity.Value;
                    }
                }
            }
        }

        private static (TradeRecord Trade, Refusal Refusal) FindCreatedTrade(MallState state, string distributorId, string tradeId)
        {
            if (string.IsNullOrWhiteSpace(tradeId))
            {
                return (null, new Refusal("PARAM_ERROR", "DistributionTradeId is required."));
            }

            var trade = state.FindTrade(distributorId, tradeId.Trim());
            if (trade == null)
            {
                return (null, new Refusal("TRADE_NOT_EXIST", $"The distributor has no trade {tradeId}."));
            }

            if (trade.Status != TradeCreated)
            {
                return (null, new Refusal("TRADE_STATUS_ERROR", $"Trade {tradeId} is {trade.Status}; only a CREATED trade can be confirmed or cancelled."));
            }

            return (trade, null);
        }

        private static ((TradeRecord Trade, MainOrderRecord Main, SubOrderRecord Sub) Found, Refusal Refusal) FindRefundable(
            MallState state, string distributorId, string subOrderId, int? claimType, int? goodsStatus)
        {
            if (string.IsNullOrWhiteSpace(subOrderId))
            {
                return (default, new Refusal("PARAM_ERROR", "SubDistributionOrderId is required."));
            }

            if (claimType != ClaimRefundOnly && claimType != ClaimReturnAndRefund)
            {
                return (default, new Refusal("PARAM_ERROR", $"BizClaimType must be 1 (refund only) or 3 (return and refund), not {claimType?.ToString() ?? "empty"}."));
            }

            if (goodsStatus is not (1 or 2 or 3))
            {
                return (default, new Refusal("PARAM_ERROR", $"GoodsStatus must be 1 (not received), 2 (received) or 3 (sent back), not {goodsStatus?.ToString() ?? "empty"}."));
            }

            var found = state.FindSubOrder(distributorId, subOrderId.Trim());
            if (found.Sub == null)
            {
                return (default, new Refusal("ORDER_NOT_EXIST", $"The distributor has no sub-order {subOrderId}."));
            }

            if (found.Trade.Status == TradeClosed)
            {
                return (default, new Refusal("ORDER_NOT_EXIST", $"Sub-order {subOrderId} belongs to the closed trade {found.Trade.DistributionTradeId}."));
            }

            return (found, null);
        }

        private Refusal CheckRefundApplication(MallState state, ApplyRefund4DistributionRequest request, SubOrderRecord sub)
        {
            var open = state.Disputes.FirstOrDefault(d =>
                d.DistributorId == request.DistributorId && d.SubDistributionOrderId == sub.SubDistributionOrderId && DisputeStatuses.IsOpen(d.DisputeStatus));
            if (open != null)
            {
                return new Refusal("DISPUTE_EXISTS", $"Sub-order {sub.SubDistributionOrderId} already has the open dispute {open.DisputeId} (status {open.DisputeStatus}).");
            }

            var reasons = _catalogue.ReasonsOf(request.BizClaimType.Value);
            var reason = reasons.FirstOrDefault(r => long.TryParse(r.ReasonTextId, out var id) && id == request.ApplyReasonTextId);
            if (reason == null)
            {
                return new Refusal("REASON_ERROR",
                    $"ApplyReasonTextId {request.ApplyReasonTextId?.ToString() ?? "empty"} is not a reason of claim type {request.BizClaimType}; the reasons are {string.Join(", ", reasons.Select(r => r.ReasonTextId))}.");
            }

            var maxFee = sub.UnitPrice * sub.Number;
            if (!request.ApplyRefundFee.HasValue || request.ApplyRefundFee.Value <= 0 || request.ApplyRefundFee.Value > maxFee)
            {
                return new Refusal("REFUND_FEE_ERROR", $"ApplyRefundFee must be more than 0 and at most {maxFee} cents, not {request.ApplyRefundFee?.ToString() ?? "empty"}.");
            }

            if (!request.ApplyRefundCount.HasValue || request.ApplyRefundCount.Value < 1 || request.ApplyRefundCount.Value > sub.Number)
            {
                return new Refusal("REFUND_COUNT_ERROR", $"ApplyRefundCount must be from 1 to {sub.Number}, not {request.ApplyRefundCount?.ToString() ?? "empty"}.");
            }

            if (reason.ProofRequired && Pictures(request).Count == 0)
            {
                return new Refusal("PROOF_REQUIRED", $"Reason {reason.ReasonTextId} ({reason.ReasonTips}) needs at least one picture in LeavePictureLists.");
            }

            if (reason.RefundDescRequired && string.IsNullOrWhiteSpace(request.LeaveMessage))
            {
                return new Refusal("REFUND_DESC_REQUIRED", $"Reason {reason.ReasonTextId} ({reason.ReasonTips}) needs a LeaveMessage.");
            }

            return null;
        }

        private static List<ApplyRefund4DistributionRequest.ApplyRefund4DistributionRequestLeavePictureLists> Pictures(ApplyRefund4DistributionRequest request) =>
            (request.LeavePictureLists ?? new List<ApplyRefund4DistributionRequest.ApplyRefund4DistributionRequestLeavePictureLists>())
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.Picture))
                .ToList();

        private static (DisputeRecord Dispute, Refusal Refusal) FindOpenDispute(MallState state, string distributorId, string subOrderId, long? disputeId)
        {
            if (string.IsNullOrWhiteSpace(subOrderId) || !disputeId.HasValue)
            {
                return (null, new Refusal("PARAM_ERROR", "SubDistributionOrderId and DisputeId are required."));
            }

            var dispute = state.Disputes.FirstOrDefault(d => d.DistributorId == distributorId && d.DisputeId == disputeId.Value);
            if (dispute == null || dispute.SubDistributionOrderId != subOrderId.Trim())
            {
                return (null, new Refusal("DISPUTE_NOT_EXIST", $"Sub-order {subOrderId} of the distributor has no dispute {disputeId}."));
            }

            if (!DisputeStatuses.IsOpen(dispute.DisputeStatus))
            {
                return (null, new Refusal("DISPUTE_STATUS_ERROR", $"Dispute {disputeId} is no longer open (status {dispute.DisputeStatus})."));
            }

            return (dispute, null);
        }

        private static ((int Number, int Size) Page, Refusal Refusal) Paging(int? pageNumber, int? pageSize)
        {
            var number = pageNumber ?? 1;
            var size = pageSize ?? DefaultPageSize;
            if (number < 1 || size < 1)
            {
                return (default, new Refusal("PARAM_ERROR", $"PageNumber (from 1) and PageSize must be positive, not {number} and {size}."));
            }

            return ((number, size), null);
        }

        private static void SetOrderStatus(TradeRecord trade, string status)
        {
            foreach (var main in trade.MainOrders)
            {
                main.OrderStatus = status;
                foreach (var sub in main.SubOrders)
                {
                    sub.OrderStatus = status;
                }
            }
        }

        /// <summary>OrderLogisticsStatus numbers: 1 not shipped, 2 shipped, 3 received.</summary>
        private static int OrderLogisticsNumber(string logisticsStatus) => logisticsStatus switch
        {
            "SHIPPED" => 2,
            "RECEIVED" => 3,
            _ => 1,
        };

        private static string TextOf(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }

            var text = token.Type == JTokenType.String ? token.Value<string>() : token.ToString(Formatting.None);
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        private sealed record Refusal(string Code, string Message);

        private sealed class OrderLine
        {
            public OrderLine(string distributionMallId, string lmItemId, string skuId, int? quantity)
            {
                IsNull = lmItemId == null && skuId == null && quantity == null && distributionMallId == null;
                DistributionMallId = distributionMallId;
                LmItemId = lmItemId?.Trim();
                SkuId = skuId?.Trim();
                Quantity = quantity;
            }

            public bool IsNull { get; }

            public string DistributionMallId { get; }

            public string LmItemId { get; }

            public string SkuId { get; }

            public int? Quantity { get; }

            public long? ParsedSkuId { get; set; }

            public CatalogueItem Item { get; set; }

            public CatalogueSku Sku { get; set; }

            public string Reason { get; set; }
        }
    }

    /// <summary>A page of catalogue items with the number of all items.</summary>
    internal sealed class ItemPage
    {
        public int TotalCount { get; set; }

        public List<ListDistributionItemWithoutCacheResponseBody.ListDistributionItemWithoutCacheResponseBodyModel> Items { get; set; }
    }
}
