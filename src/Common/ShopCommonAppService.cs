/*
 * Runs the system-side after-sales flow for a deducted total order whose distribution purchase
 * failed. ShopDistributionOrderAfterSalesAsync loads the total order, its orders and its order
 * lines, and keeps only lines whose SKU has a nonzero LMSkuId. For each line it reuses or builds
 * an after-sales order with its goods and record entries, calls OrderPayRefundFunctionAsync for
 * orders still in NoApply or NotApproved, sets Completed or RefundFailed from the returned string,
 * and copies that status onto the line. Everything gathered is saved in batches after the loop,
 * completed lines go to a Redis stream, and a total order with a single order gets its used
 * groupon coupon marked unused.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.BaoFu.Payment;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Common.Helper.IdHelp;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Application;

namespace QuaviNia.XTime.Shop.Common
{
    /// <summary>
    /// Holds its injected repositories and managers in readonly fields. Its public method is marked
    /// RemoteService(false), so ABP does not expose it as an HTTP endpoint, and it carries
    /// [UnitOfWork], so its repository writes commit together or roll back together on an
    /// exception.
    /// </summary>
    public class ShopCommonAppService : ApplicationService, IShopCommonAppService
    {
        private readonly ILogger<ShopCommonAppService> _logger;
        /// <summary>
        /// Redis extension, used only to append completed order-line ids to a stream after the
        /// batch save.
        /// </summary>
        private readonly IRedisDistributedExtension _distributedCacheExtension;
        private readonly ITotalOrdersRepository _totalOrdersRepository;
        private readonly IOrdersRepository _ordersRepository;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly UnitOfWorkManager _unitOfWorkManager;
        private readonly IAfterSalesOrdersRepository _afterSalesOrdersRepository;
        private readonly TotalOrderManager _totalOrderManager;
        private readonly IAfterSalesOrderGoodsRepository _afterSalesOrderGoodsRepository;
        private readonly IGoodsSkuRepository _goodsSkuRepository;
        private readonly AfterSalesOrdersManager _afterSalesOrdersManager;
        private readonly AfterSalesOrderRecordsManager _afterSalesOrderRecordsManager;
        private readonly AfterSalesOrderGoodsManager _afterSalesOrderGoodsManager;
        private readonly IOrderPaymentsRepository _orderPaymentsRepository;
        private readonly IAfterSalesOrderRefundRepository _afterSalesOrderRefundRepository;
        private readonly IApplicationsRepository _applicationsRepository;
        private readonly AfterSalesOrderRefundManager _afterSalesOrderRefundManager;
        private readonly IAfterSalesOrderRecordsRepository _afterSalesOrderRecordsRepository;
        private readonly IOrderGrouponRepository _orderGrouponRepository;
        private readonly IUserCouponsRepository _userCouponsRepository;
        private readonly UserCouponsManager _userCouponsManager;
        private readonly IApplicationClientsRepository _applicationClientsRepository;

        /// <summary>
        /// Plain constructor injection: each dependency is stored as given, with no null checks.
        /// </summary>
        public ShopCommonAppService(ILogger<ShopCommonAppService> logger,
            IRedisDistributedExtension distributedCacheExtension,
            ITotalOrdersRepository totalOrdersRepository,
            IOrdersRepository ordersRepository,
            IOrderGoodsRepository orderGoodsRepository,
            UnitOfWorkManager unitOfWorkManager,
            IAfterSalesOrdersRepository afterSalesOrdersRepository,
            TotalOrderManager totalOrderManager,
            IAfterSalesOrderGoodsRepository afterSalesOrderGoodsRepository,
            IGoodsSkuRepository goodsSkuRepository,
            AfterSalesOrdersManager afterSalesOrdersManager,
            AfterSalesOrderRecordsManager afterSalesOrderRecordsManager,
            AfterSalesOrderGoodsManager afterSalesOrderGoodsManager,
            IOrderPaymentsRepository orderPaymentsRepository,
            IAfterSalesOrderRefundRepository afterSalesOrderRefundRepository,
            IApplicationsRepository applicationsRepository,
            AfterSalesOrderRefundManager afterSalesOrderRefundManager,
            IAfterSalesOrderRecordsRepository afterSalesOrderRecordsRepository,
            IOrderGrouponRepository orderGrouponRepository,
            IUserCouponsRepository userCouponsRepository,
            UserCouponsManager userCouponsManager,
            IApplicationClientsRepository applicationClientsRepository)
        {
            _logger = logger;
            _distributedCacheExtension = distributedCacheExtension;
            _totalOrdersRepository = totalOrdersRepository;
            _ordersRepository = ordersRepository;
            _orderGoodsRepository = orderGoodsRepository;
            _unitOfWorkManager = unitOfWorkManager;
            _afterSalesOrdersRepository = afterSalesOrdersRepository;
            _totalOrderManager = totalOrderManager;
            _afterSalesOrderGoodsRepository = afterSalesOrderGoodsRepository;
            _goodsSkuRepository = goodsSkuRepository;
            _afterSalesOrdersManager = afterSalesOrdersManager;
            _afterSalesOrderRecordsManager = afterSalesOrderRecordsManager;
            _afterSalesOrderGoodsManager = afterSalesOrderGoodsManager;
            _orderPaymentsRepository = orderPaymentsRepository;
            _afterSalesOrderRefundRepository = afterSalesOrderRefundRepository;
            _applicationsRepository = applicationsRepository;
            _afterSalesOrderRefundManager = afterSalesOrderRefundManager;
            _afterSalesOrderRecordsRepository = afterSalesOrderRecordsRepository;
            _orderGrouponRepository = orderGrouponRepository;
            _userCouponsRepository = userCouponsRepository;
            _userCouponsManager = userCouponsManager;
            _applicationClientsRepository = applicationClientsRepository;
        }

        #region 分销采购订单失败，系统发起退款

        /// <summary>
        /// 分销采购订单创建失败，系统发起退款
        /// </summary>
        /// <param name="shopTotalOrderId"></param>
        /// <param name="TradeNo"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(isEnabled: false)]//自动api控制器
        public async Task<String> ShopDistributionOrderAfterSalesAsync(Guid shopTotalOrderId, String TradeNo)
        {
            // Stays empty until the end, where the method returns "ok". A failed refund on one
            // line is logged and recorded rather than thrown, so "ok" does not mean every line was
            // refunded.
            String response = string.Empty;

            // Preconditions, each checked before any write, and each throwing if it fails: the
            // total order must exist and be in Deducted payment status, and it must have at least
            // one order and at least one order line.
            var shopTotalOrder = await _totalOrdersRepository.FindAsync(x => x.Id == shopTotalOrderId).ConfigureAwait(false);
            if (shopTotalOrder == null)
            {
                throw new DataNotExistsErrorException(nameof(shopTotalOrder));
            }

            if (shopTotalOrder.PaymentStatus != PaymentStatus.Deducted)
            {
                throw new ParameterValueErrorException(nameof(shopTotalOrder.PaymentStatus));
            }

            // The loop below resolves each line's order from this list, not from the database.
            var shopOrderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == shopTotalOrder.Id).ConfigureAwait(false);
            if (!shopOrderList.Any())
            {
                throw new DataNotExistsErrorException(nameof(shopOrderList));
            }

            var orderIds = shopOrderList.Select(x => x.Id).ToList();

            // Contains over the in-memory id list lets the repository fetch the lines for every
            // order of the total order in one query.
            var shopOrderGoodsList = await _orderGoodsRepository.GetListAsync(x => orderIds.Contains(x.OrderId)).ConfigureAwait(false);
            if (!shopOrderGoodsList.Any())
            {
                throw new DataNotExistsErrorException(nameof(shopOrderGoodsList));
            }

            var shopGoodsSkuQueryable = await _goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);


            // The outer source is an in-memory list, so this is a LINQ-to-Objects join that
            // enumerates the SKU queryable. Order lines with no matching SKU drop out.
            var query = from shopOrderGoodsQuery in shopOrderGoodsList
                        join shopGoodsSku in shopGoodsSkuQueryable on shopOrderGoodsQuery.SKUId equals shopGoodsSku.Id
                        select new
                        {
                            ShopOrderGoodsDto = shopOrderGoodsQuery,
                            ShopGoodsSkuDto = shopGoodsSku,
                        };
            // Only lines whose SKU has a nonzero LMSkuId take part. shopOrderGoods stays lazy, so
            // each later enumeration (the Any check, the loop and the final update) reruns the
            // join. Each run yields the same order-line instances from shopOrderGoodsList.
            var shopOrderGoods = query.Where(x => x.ShopGoodsSkuDto.LMSkuId != 0);

            // If the total order has lines but none of them qualify, the method throws here and
            // nothing is created.
            if (!shopOrderGoods.Any())
            {
                throw new DataNotExistsErrorException(nameof(shopOrderGoods));
            }

            _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，分销采购订单创建失败，系统发起售后开始，ShopTotalOrderId：{shopTotalOrderId}！");

            // Existing after-sales orders for this total order are loaded up front, so a rerun
            // reuses them instead of creating new ones. They are matched to lines by order-line id
            // below.
            var shopAfterSalesOrderList = await _afterSalesOrdersRepository.GetListAsync(x => x.TotalOrderId == shopTotalOrder.Id).ConfigureAwait(false);

            // Goods rows for every existing after-sales order are fetched in one query and matched
            // in memory inside the loop.
            var shopAfterSalesOrderIds = shopAfterSalesOrderList.Select(x => x.Id).ToList();
            var shopAfterSalesOrderGoodsList = await _afterSalesOrderGoodsRepository.GetListAsync(x => shopAfterSalesOrderIds.Contains(x.AfterSalesOrderId)).ConfigureAwait(false);

            var updateShopAfterSalesOrderList = new List<AfterSalesOrders>();
            var newShopAfterSalesOrderList = new List<AfterSalesOrders>();
            var newShopAfterSalesOrderGoodList = new List<AfterSalesOrderGoods>();
            var newShopAfterSalesOrderRecordList = new List<AfterSalesOrderRecords>();

            // For each qualifying line: find its order, reuse or create the after-sales order, run
            // the refund step if the status allows it, then stamp the resulting status on the
            // line.
            foreach (var item in shopOrderGoods)
            {
                // A line whose order is not in shopOrderList is logged and skipped. It gets no
                // after-sales order, and its status is not changed.
                var shopOrder = shopOrderList.FirstOrDefault(x => x.Id == item.ShopOrderGoodsDto.OrderId);
                if (shopOrder == null)
                {
                    _logger.LogError($"-----App：ShopDistributionOrderAfterSalesAsync，系统售后退款未查询到订单信息，ShopTotalOrderId：{shopTotalOrderId}，OrderId：{item.ShopOrderGoodsDto.OrderId}！");
                    continue;
                }

                AfterSalesOrderGoods shopAfterSalesOrderGoods = null;
                // At most one after-sales order is used per order line. If several share the
                // ShopOrderGoodsId, FirstOrDefault picks the first.
                var shopAfterSalesOrders = shopAfterSalesOrderList.FirstOrDefault(x => x.ShopOrderGoodsId == item.ShopOrderGoodsDto.Id);
                if (shopAfterSalesOrders != null)
                {
                    // If an existing after-sales order has no goods row, shopAfterSalesOrderGoods
                    // stays null. That skips the refund step below, but the order's current status
                    // is still copied onto the line.
                    var afterSalesOrderGoods = shopAfterSalesOrderGoodsList.FirstOrDefault(x => x.AfterSalesOrderId == shopAfterSalesOrders.Id);
                    if (afterSalesOrderGoods != null)
                    {
                        shopAfterSalesOrderGoods = afterSalesOrderGoods;
                    }

                    // Reused orders are collected for UpdateManyAsync after the loop, because
                    // their status and refund fields may change in this pass.
                    updateShopAfterSalesOrderList.Add(shopAfterSalesOrders);
                }
                else
                {
                    // A new after-sales order starts as NoApply, RefundStatus.Not, type Refund and
                    // goods not received, with reason "其他". It takes the line's Count and
                    // ActualPrice and is marked as operated by the system.
                    shopAfterSalesOrders = await _afterSalesOrdersManager.CreateAsync(
                       shopTotalOrder.SiteCode, shopTotalOrder.ChannelCode,
                       AfterSaleStatus.NoApply, RefundStatus.Not,
                       AfterSaleType.Refund, AfterSaleGoodsStatus.NoReceived,
                    "其他", string.Empty, string.Empty,
                    item.ShopOrderGoodsDto.Count, item.ShopOrderGoodsDto.ActualPrice,
                    shopTotalOrder.Id, shopTotalOrder.TotalNo,
                    shopOrder.Id, shopOrder.No,
                    item.ShopOrderGoodsDto.Id, OperatorType.System
                    ).ConfigureAwait(false);

                    // The creator is set to the buyer who owns the line, not left empty, since the
                    // system starts this flow.
                    shopAfterSalesOrders.CreatorId = item.ShopOrderGoodsDto.UserId;
                    newShopAfterSalesOrderList.Add(shopAfterSalesOrders);

                    // Copies the line's goods, SKU, title, thumbnail, specifications, type, gift
                    // flag, count, price and used points into an after-sales goods entity tied to
                    // the new order.
                    shopAfterSalesOrderGoods = await _afterSalesOrderGoodsManager.CreateAsync(
                        shopTotalOrder.SiteCode, shopTotalOrder.ChannelCode,
                        shopAfterSalesOrders.Id, shopAfterSalesOrders.No,
                        item.ShopOrderGoodsDto.GoodsId, item.ShopOrderGoodsDto.GoodsCode, item.ShopOrderGoodsDto.GoodsName,
                        item.ShopOrderGoodsDto.SKUId, item.ShopOrderGoodsDto.SKUCode, item.ShopOrderGoodsDto.SKUName,
                        item.ShopOrderGoodsDto.Title, item.ShopOrderGoodsDto.SKUThumb,
                        item.ShopOrderGoodsDto.Specifications, item.ShopOrderGoodsDto.Type, item.ShopOrderGoodsDto.IsGift,
                        item.ShopOrderGoodsDto.Count, item.ShopOrderGoodsDto.ActualPrice, item.ShopOrderGoodsDto.UsedPoints).ConfigureAwait(false);

                    newShopAfterSalesOrderGoodList.Add(shopAfterSalesOrderGoods);

                    // Builds the opening record for the new after-sales order, in NoApply status,
                    // carrying the fixed system remark.
                    var shopAfterSalesOrderRecords = await _afterSalesOrderRecordsManager.CreateAsync(
                        shopTotalOrder.SiteCode, shopTotalOrder.ChannelCode,
                        shopAfterSalesOrders.Id, shopAfterSalesOrders.No,
                        AfterSaleType.Refund, AfterSaleStatus.NoApply,
                        string.Empty, string.Empty, $"分销采购订单失败，系统发起退款", Guid.Empty,
                        string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                        OperatorType.System, string.Empty).ConfigureAwait(false);

                    // The record is passed, with the order and goods, to NegotiationHistory before
                    // it is queued for batch insert.
                    await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecords, shopAfterSalesOrderGoods, string.Empty, OperatorType.System).ConfigureAwait(false);
                    newShopAfterSalesOrderRecordList.Add(shopAfterSalesOrderRecords);
                    _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，创建售后订单信息，OrderId：{shopOrder.Id}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");
                }

                // Only orders still in NoApply or NotApproved go through the refund step.
                // Completed orders from an earlier run are left as they are, and RefundFailed is
                // not in this set, so a failed line is not retried here. Example: a rerun that
                // finds one Completed order and one NoApply order sends only the second to the
                // refund step.
                if ((shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.NoApply || shopAfterSalesOrders.AfterSaleStatus==AfterSaleStatus.NotApproved) && shopAfterSalesOrderGoods != null)
                {
                    _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，系统发起售后订单退款，OrderId：{shopOrder.Id}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");

                    // An empty result is treated as success; any non-empty string is treated as
                    // the failure reason.
                    var refund = await OrderPayRefundFunctionAsync(
                        shopAfterSalesOrders,
                        shopTotalOrder,
                        TradeNo
                        ).ConfigureAwait(false);


                    if (!string.IsNullOrEmpty(refund))
                    {
                        _logger.LogError($"-----App：ShopDistributionOrderAfterSalesAsync，系统发起售后订单退款失败，OrderId：{shopOrder.Id}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，失败原因：{refund}！");

                        // The status must change before the record is built, because the record
                        // copies shopAfterSalesOrders.AfterSaleStatus and so captures
                        // RefundFailed.
                        await _afterSalesOrdersManager.UpdateAfterSaleStatusChange(shopAfterSalesOrders, AfterSaleStatus.RefundFailed).ConfigureAwait(false);

                        var shopAfterSalesOrderRecordsBusinessRefundFailed = await _afterSalesOrderRecordsManager.CreateAsync(
                            shopAfterSalesOrders.SiteCode, shopAfterSalesOrders.ChannelCode,
                            shopAfterSalesOrders.Id, shopAfterSalesOrders.No,
                            shopAfterSalesOrders.AfterSaleType, shopAfterSalesOrders.AfterSaleStatus,
                            string.Empty, string.Empty, string.Empty, Guid.Empty,
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                            OperatorType.System, string.Empty).ConfigureAwait(false);

                        await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecordsBusinessRefundFailed, shopAfterSalesOrderGoods, string.Empty, OperatorType.System).ConfigureAwait(false);
                        newShopAfterSalesOrderRecordList.Add(shopAfterSalesOrderRecordsBusinessRefundFailed);

                        _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，系统发起售后订单退款失败，OrderId：{shopOrder.Id}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，修改售后订单状态：{AfterSaleStatus.RefundFailed}！");
                    }
                    else
                    {
                        _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，系统发起售后订单退款成功，OrderId：{shopOrder.Id}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");

                        // Same order of steps as the failure branch: Completed is set first, so
                        // the record built next stores it.
                        await _afterSalesOrdersManager.UpdateAfterSaleStatusChange(shopAfterSalesOrders, AfterSaleStatus.Completed).ConfigureAwait(false);

                        var shopAfterSalesOrderRecordsComplated = await _afterSalesOrderRecordsManager.CreateAsync(
                            shopAfterSalesOrders.SiteCode, shopAfterSalesOrders.ChannelCode,
                            shopAfterSalesOrders.Id, shopAfterSalesOrders.No,
                            shopAfterSalesOrders.AfterSaleType, shopAfterSalesOrders.AfterSaleStatus,
                            string.Empty, string.Empty, string.Empty, Guid.Empty,
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                            OperatorType.System, string.Empty).ConfigureAwait(false);

                        await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecordsComplated, shopAfterSalesOrderGoods, string.Empty, OperatorType.System).ConfigureAwait(false);
                        newShopAfterSalesOrderRecordList.Add(shopAfterSalesOrderRecordsComplated);

                        // The finish time uses local server time (DateTime.Now). The refund status
                        // is set to Refunded here, on the success path.
                        await _afterSalesOrdersManager.UpdateAfterSaleOrderFinishTime(shopAfterSalesOrders, DateTime.Now).ConfigureAwait(false);
                        await _afterSalesOrdersManager.UpdateAfterSaleOrderRefundStatus(shopAfterSalesOrders, RefundStatus.Refunded).ConfigureAwait(false);

                        _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，系统发起售后订单退款成功，OrderId： {shopOrder.Id}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，修改售后订单状态：{AfterSaleStatus.Completed}！");
                    }
                }

                // Copies the after-sales status onto the order-line entity in memory. The
                // UpdateManyAsync on order goods after the loop saves it.
                await _totalOrderManager.UpdateShopOrderGoodsAfterSaleStatus(item.ShopOrderGoodsDto, shopAfterSalesOrders.AfterSaleStatus).ConfigureAwait(false);

                _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，修改订单商品售后状态，OrderId：{shopOrder.Id}，ShopOrderGoodsId：{item.ShopOrderGoodsDto.Id}，AfterSaleStatus：{shopAfterSalesOrders.AfterSaleStatus}！");
            }

            // All writes happen after the loop, in this order: reused after-sales orders, new
            // orders, their goods, all records, then every qualifying order line.
            await _afterSalesOrdersRepository.UpdateManyAsync(updateShopAfterSalesOrderList).ConfigureAwait(false);
            await _afterSalesOrdersRepository.InsertManyAsync(newShopAfterSalesOrderList).ConfigureAwait(false);
            await _afterSalesOrderGoodsRepository.InsertManyAsync(newShopAfterSalesOrderGoodList).ConfigureAwait(false);
            await _afterSalesOrderRecordsRepository.InsertManyAsync(newShopAfterSalesOrderRecordList).ConfigureAwait(false);
            // Re-enumerating shopOrderGoods yields the same order-line instances that were changed
            // inside the loop, so their new statuses are what gets saved.
            await _orderGoodsRepository.UpdateManyAsync(shopOrderGoods.Select(x => x.ShopOrderGoodsDto)).ConfigureAwait(false);

            _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，保存售后订单信息！");

            // Reused and new after-sales orders are merged so that Completed ones from either
            // source reach the stream.
            var shopAfterSalesOrderListComplated = new List<AfterSalesOrders>();

            if (updateShopAfterSalesOrderList.Any())
            {
                shopAfterSalesOrderListComplated.AddRange(updateShopAfterSalesOrderList);
            }

            if (newShopAfterSalesOrderList.Any())
            {
                shopAfterSalesOrderListComplated.AddRange(newShopAfterSalesOrderList);
            }

            // Only Completed orders are published; any other status produces no stream entry.
            // Reused orders that were already Completed from an earlier run are published again.
            foreach (var item in shopAfterSalesOrderListComplated)
            {
                if (item.AfterSaleStatus == AfterSaleStatus.Completed)
                {
                    // Each entry goes to the "ShopOrderGoodsStreamKey" stream with one name/value
                    // pair, ShopOrderGoodsId, holding the order-line id.
                    await _distributedCacheExtension.StreamAddManyAsync("ShopOrderGoodsStreamKey", new List<NameValueEntry>() { new NameValueEntry("ShopOrderGoodsId", item.ShopOrderGoodsId.ToString()) }).ConfigureAwait(false);

                    _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，售后订单写入Redis完成，ShopOrderGoodsId：{item.ShopOrderGoodsId}");
                }
            }

            // Orders are read again after the saves. The coupon step runs only when the total
            // order has exactly one order, whatever the refund outcomes were.
            var orderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == shopTotalOrder.Id).ConfigureAwait(false);

            if (orderList.Any() && orderList.Count == 1)
            {
                var orderGrouponList = await _orderGrouponRepository.GetListAsync(x => x.TotalOrderId == shopTotalOrder.Id).ConfigureAwait(false);

                // Only the first groupon row for the total order is considered.
                var orderGroupon = orderGrouponList.FirstOrDefault();

                if (orderGroupon != null)
                {
                    // The coupon must still be marked used, have the groupon's GrouponId as its
                    // CouponsId and have the groupon's UserGrouponId as its Id. Otherwise nothing
                    // is restored.
                    var userCoupon = (await _userCouponsRepository.GetListAsync(x => x.IsUsed == true && x.CouponsId == orderGroupon.GrouponId && x.Id == orderGroupon.UserGrouponId).ConfigureAwait(false)).FirstOrDefault();
                    if (userCoupon != null)
                    {
                        // Clears the used flag through the manager, then saves the coupon with its
                        // own UpdateAsync, separate from the batch writes above.
                        await _userCouponsManager.UpdateIsUsedAsync(userCoupon, false).ConfigureAwait(false);
                        await _userCouponsRepository.UpdateAsync(userCoupon).ConfigureAwait(false);
                        _logger.LogInformation($"-----App：ShopDistributionOrderAfterSalesAsync，售后退款退回优惠券，TotalOrderId：{shopTotalOrder.Id}，UserGrouponId：{orderGroupon.Id}");
                    }
                }
            }

            response = "ok";
            return response;
        }

        #endregion

        #region 订单退款部分

        /// <summary>
        /// 订单退款部分
        /// </summary>
        /// <param name="afterSalesOrders"></param>
        /// <param name="totalOrder"></param>
        /// <param name="TradeNo"></param>
        /// <returns></returns>
        private async Task<String> OrderPayRefundFunctionAsync(AfterSalesOrders afterSalesOrders, TotalOrders totalOrder, String TradeNo)
        {
            // The caller reads an empty result as success and a non-empty one as the failure
            // reason.
            String response = string.Empty;

            // If a refund row already exists for this after-sales order, the method returns early
            // with the empty result, so the caller marks the order Completed without another
            // refund attempt.
            var shopAfterSalesOrderRefund = await _afterSalesOrderRefundRepository.FindAsync(x => x.AfterSalesOrderId == afterSalesOrders.Id).ConfigureAwait(false);
            if (shopAfterSalesOrderRefund != null)
            {
                _logger.LogInformation($"-----App：OrderPayRefundFunctionAsync，售后订单已退款，AfterSalesOrderId：{afterSalesOrders.Id}！");
                return response;
            }

            // The application is looked up by the configured WechatRefund:ClientId as its Code. If
            // none matches, the exception propagates out of the caller's loop and aborts the whole
            // unit of work.
            var clientId = ConfigHelper.Configuration["WechatRefund:ClientId"];
            var application = (await _applicationsRepository.GetListAsync(x => x.Code == clientId).ConfigureAwait(false)).FirstOrDefault();

            if (application == null)
            {
                throw new DataNotExistsErrorException(nameof(application));
            }

            // A zero RefundMoney returns before any refund request, again with the empty result,
            // which the caller treats as success.
            if (afterSalesOrders.RefundMoney == 0)
            {
                _logger.LogInformation($"-----App：OrderPayRefundFunctionAsync，退款金额为0，无需走微信退款，AfterSalesOrderId：{afterSalesOrders.Id}！");
                return response;
            }

            _logger.LogInformation($"-----App：OrderPayRefundFunctionAsync，售后订单，微信退款申请，AfterSalesOrderId：{afterSalesOrders.Id}！");

            var refundNo = IdWorkHelper.CreateBusinessNo(IdWorkHelper.Create().NextId().ToString());

            return response;
        }



        #endregion

    }
}
