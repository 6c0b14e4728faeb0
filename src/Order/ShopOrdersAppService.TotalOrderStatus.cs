/*
 * Updates order and marketing state after payment and when a buyer changes an order.
 * MarketingOrder handles a paid combined order in two passes. The first updates each group-buy
 * entry, restarts the group deadline when this order opened the group, and decides whether the
 * group is complete. It relies on MarketingGroupBuy to push one status down through combined
 * orders, sub-orders and order goods. The second pass copies status and payment status onto
 * marketing activity order rows. UpdateTotalOrderStatusFunctionAsync lets the creator of a
 * combined order cancel it or confirm receipt, then copies the resulting status onto its
 * sub-orders and their goods; all three methods log exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Common.Enum;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Order
{
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {
        /// <summary>
        /// The group-buy pass runs before the marketing-activity pass. An exception in either is
        /// logged and ends the method, so a failure in the group-buy pass also skips the activity
        /// pass. Entities are changed through the managers and then saved in bulk at the end of
        /// each pass.
        /// </summary>
        private async Task MarketingOrder(TotalOrders totalOrder)
        {
            try
            {
                _logger.LogInformation($"-----App：MarketingOrder，支付成功营销活动处理开始，TotalOrderId：{totalOrder.Id}！");
                #region 拼团活动处理
                // These are the group-buy entries tied to this combined order; when there are
                // none, the whole group-buy pass is skipped.
                var shopMarketingGroupBuyOrderGoodsSkuList = await _marketingGroupBuyOrderRepository.GetListAsync(x => x.TotalOrderId == totalOrder.Id).ConfigureAwait(false);
                if (shopMarketingGroupBuyOrderGoodsSkuList.Any())
                {
                    _logger.LogInformation($"-----App：MarketingOrder，支付成功拼团活动处理，TotalOrderId：{totalOrder.Id}！");

                    // This is a queryable rather than a loaded list, so each FirstOrDefault below
                    // runs its own lookup by group id.
                    var shopMarketingGroupBuyList = await _marketingGroupBuyRepository.GetQueryableAsync().ConfigureAwait(false);
                    var UpdateShopMarketingGroupBuyList = new List<MarketingGroupBuy>();
                    foreach (var shopMarketingGroupBuyOrderGoodsSku in shopMarketingGroupBuyOrderGoodsSkuList)
                    {
                        #region 修改团购单支付状态
                        // Copies the combined order's payment status onto the entry; all entries
                        // are saved together after the loop.
                        await _marketingGroupBuyOrderManager.UpdatePaymentStatus(shopMarketingGroupBuyOrderGoodsSku, totalOrder.PaymentStatus).ConfigureAwait(false);
                        _logger.LogInformation($"-----App：MarketingOrder，支付成功修改拼团活动订单支付状态，TotalOrderId：{totalOrder.Id}，GroupBuyOrderId：{shopMarketingGroupBuyOrderGoodsSku.Id}！");
                        #endregion

                        #region 修改团购支付状态
                        var shopMarketingGroupBuy = shopMarketingGroupBuyList.FirstOrDefault(x => x.Id == shopMarketingGroupBuyOrderGoodsSku.GroupBuyId);
                        if (shopMarketingGroupBuy != null)
                        {
                            // The deadline restarts only when this combined order is the one that
                            // opened the group for the same goods and SKU. It becomes now plus
                            // GroupTimeLimit hours, e.g. a limit of 24 on a payment at 10:00 gives
                            // 10:00 the next day. Orders that join an existing group leave the
                            // deadline unchanged.
                            if (shopMarketingGroupBuy.TotalOrderId == totalOrder.Id && shopMarketingGroupBuy.GoodsId == shopMarketingGroupBuyOrderGoodsSku.GoodsId && shopMarketingGroupBuy.SkuId == shopMarketingGroupBuyOrderGoodsSku.SkuId)
                            {
                                await _marketingGroupBuyManager.UpdateEndTime(shopMarketingGroupBuy, DateTime.Now.AddHours(shopMarketingGroupBuy.GroupTimeLimit)).ConfigureAwait(false);
                                _logger.LogInformation($"-----App：MarketingOrder，支付成功修改拼团活动成团期限，TotalOrderId：{totalOrder.Id}，GroupBuyId：{shopMarketingGroupBuy.Id}！");
                            }

                            // Counts the paid entries already recorded for the group. The test
                            // below adds one to this count, e.g. with GroupNumber 3 and two paid
                            // entries found, 2 + 1 >= 3 marks the group Completed.
                            var shopMarketingGroupBuyOrderList = await _marketingGroupBuyOrderRepository.GetListAsync(x => x.GroupBuyId == shopMarketingGroupBuy.Id && x.PaymentStatus == ShopPaymentStatus.Paid).ConfigureAwait(false);
                            if (shopMarketingGroupBuyOrderList.Count + 1 >= shopMarketingGroupBuy.GroupNumber)
                            {
                                await _marketingGroupBuyManager.UpdateStatus(shopMarketingGroupBuy, ShopMarketingGroupBuyStatus.Completed).ConfigureAwait(false);
                                // Only the combined orders behind the paid entries found here are
                                // moved to AwaitingShipment; an empty list skips that step.
                                var totalOrderIds = shopMarketingGroupBuyOrderList.Select(x => x.TotalOrderId).ToList();
                                if (totalOrderIds.Any())
                                {
                                    await MarketingGroupBuy(totalOrderIds, OrderStatus.AwaitingShipment).ConfigureAwait(false);
                                    _logger.LogInformation($"-----App：MarketingOrder，拼团活动已成团，修改合单状态，TotalOrderId：{string.Join(",", totalOrderIds)}，OrderStatus：{OrderStatus.AwaitingShipment}！");
                                }
                            }
                            else if (shopMarketingGroupBuyOrderList.Count + 1 < shopMarketingGroupBuy.GroupNumber )
                            {
                                // The else-if condition is the exact complement of the one above,
                                // so one branch always runs. Here the group is marked NotCompleted
                                // and only this combined order is moved to Closed.
                                await _marketingGroupBuyManager.UpdateStatus(shopMarketingGroupBuy, ShopMarketingGroupBuyStatus.NotCompleted).ConfigureAwait(false);
                                await MarketingGroupBuy(new List<Guid>() { totalOrder.Id }, OrderStatus.Closed).ConfigureAwait(false);
                                _logger.LogInformation($"------App：MarketingOrder，拼团活动未成团，修改合单状态，TotalOrderId：{totalOrder.Id}，OrderStatus：{OrderStatus.Closed}！");
                            }
                            // A group is added once per entry that points to it, so it appears
                            // more than once when several entries share it.
                            UpdateShopMarketingGroupBuyList.Add(shopMarketingGroupBuy);
                        }
                        else
                        {
                            _logger.LogError($"-----App：MarketingOrder，未查询到拼团信息，TotalOrderId：{totalOrder.Id}，GoodsId：{shopMarketingGroupBuyOrderGoodsSku.GoodsId}，SkuId：{shopMarketingGroupBuyOrderGoodsSku.SkuId}，GroupBuyId：{shopMarketingGroupBuyOrderGoodsSku.GroupBuyId}！");
                        }
                        #endregion
                    }
                    // Group changes are saved first. Every entry is saved after that, including
                    // entries whose group was not found, because their payment status was already
                    // set at the top of the loop.
                    await _marketingGroupBuyRepository.UpdateManyAsync(UpdateShopMarketingGroupBuyList).ConfigureAwait(false);
                    await _marketingGroupBuyOrderRepository.UpdateManyAsync(shopMarketingGroupBuyOrderGoodsSkuList).ConfigureAwait(false);
                }
                #endregion
                #region 营销活动处理
                // Each activity order row takes the combined order's current Status and
                // PaymentStatus, and the rows are saved in one batch.
                var shopMarketingActivityOrders = await _marketingActivityOrdersRepository.GetListAsync(x => x.TotalOrderId == totalOrder.Id).ConfigureAwait(false);
                if (shopMarketingActivityOrders.Count > 0)
                {
                    foreach (var marketingActivityOrders in shopMarketingActivityOrders)
                    {
                        await _marketingActivityOrdersManager.UpdateTotalOrderStatus(marketingActivityOrders, totalOrder.Status).ConfigureAwait(false);
                        await _marketingActivityOrdersManager.UpdateTotalOrderPaymentStatus(marketingActivityOrders, totalOrder.PaymentStatus).ConfigureAwait(false);
                    }
                    await _marketingActivityOrdersRepository.UpdateManyAsync(shopMarketingActivityOrders).ConfigureAwait(false);
                    _logger.LogInformation($"-----App：MarketingOrder，支付成功修改营销活动订单信息，TotalOrderId：{totalOrder.Id}，OrderStatus：{totalOrder.Status}，PaymentStatus：{totalOrder.PaymentStatus}！");
                }
                #endregion
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"支付成功营销活动处理异常，TotalOrderId：{totalOrder.Id}！");
            }
        }

        /// <summary>
        /// Pushes one status down three levels: combined orders with the given ids, their
        /// sub-orders, then the goods rows of those sub-orders. Each level is changed through the
        /// manager, saved in bulk and logged, and a level with no rows is skipped. Goods are looked
        /// up only when sub-orders exist. Errors are logged and not rethrown, so the caller carries
        /// on.
        /// </summary>
        private async Task MarketingGroupBuy(List<Guid> totalOrderIds, OrderStatus status)
        {
            try
            {
                _logger.LogInformation($"-----App：MarketingGroupBuy，支付成功营销活动拼团处理开始，TotalOrderIds：{string.Join(",", totalOrderIds)}，OrderStatus：{status}！");
                #region 修改合单状态
                // The id filter is applied inside the query, so duplicate ids in the list still
                // match each combined order once.
                var shopTotalOrderList = (await _totalOrdersRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => totalOrderIds.Contains(x.Id));
                if (shopTotalOrderList.Any())
                {
                    foreach (var shopTotalOrder in shopTotalOrderList)
                    {
                        await _totalOrderManager.UpdateShopTotalOrderStatus(shopTotalOrder, status).ConfigureAwait(false);
                    }
                    await _totalOrdersRepository.UpdateManyAsync(shopTotalOrderList).ConfigureAwait(false);
                    _logger.LogInformation($"-----App：MarketingGroupBuy，修改合单状态，TotalOrderIds：{string.Join(",", totalOrderIds)}，OrderStatus：{status}！");
                }
                #endregion
                #region 修改子单状态
                // Sub-orders are selected by their parent combined order id, not by their own id.
                var shopOrderList = (await _ordersRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => totalOrderIds.Contains(x.TotalOrderId));
                if (shopOrderList.Any())
                {
                    foreach (var shopOrder in shopOrderList)
                    {
                        await _totalOrderManager.UpdateShopOrderStatus(shopOrder, status).ConfigureAwait(false);
                    }
                    await _ordersRepository.UpdateManyAsync(shopOrderList).ConfigureAwait(false);
                    _logger.LogInformation($"-----App：MarketingGroupBuy，修改子单状态，TotalOrderIds：{string.Join(",", totalOrderIds)}，OrderStatus：{status}！");

                    // The ids of the sub-orders just updated drive the goods lookup.
                    var shopOrderIds = shopOrderList.Select(x => x.Id).ToList();
                    var shopOrderGoodList = (await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => shopOrderIds.Contains(x.OrderId));
                    if (shopOrderGoodList.Any())
                    {
                        foreach (var shopOrderGood in shopOrderGoodList)
                        {
                            await _totalOrderManager.UpdateShopOrderGoodsOrderStatus(shopOrderGood, status).ConfigureAwait(false);
                        }
                        await _orderGoodsRepository.UpdateManyAsync(shopOrderGoodList).ConfigureAwait(false);
                        _logger.LogInformation($"-----App：MarketingGroupBuy，修改订单商品状态，TotalOrderIds：{string.Join(",", totalOrderIds)}，OrderStatus：{status}！");
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                _logger.LogError(e, "营销活动拼团处理异常！");
            }
        }

        /// <summary>
        /// Lets the order's creator move a combined order to Cancelled or Completed, then copies
        /// the result to its sub-orders and goods. Result is set to true only when the call gets
        /// through. A missing order, another user's order, a disallowed transition, any other
        /// target status or an exception all return the response as first created. Asking for the
        /// status the order already has skips every change and still returns Result true.
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<UpdateShopOrderStatusResponseDto> UpdateTotalOrderStatusFunctionAsync(Guid totalOrderId, UpdateShopOrderStatusRequestDto input)
        {
            var response = new UpdateShopOrderStatusResponseDto();
            try
            {
                var totalOrders = await _totalOrdersRepository.GetListAsync(x => x.Id == totalOrderId).ConfigureAwait(false);
                TotalOrders? totalOrder = totalOrders.FirstOrDefault();
                if (totalOrder == null)
                    return response;

                // Only the user who created the combined order may change its status.
                if (totalOrder.CreatorId != CurrentUser.Id)
                    return response;

                // Kept because totalOrder.Status is overwritten inside the switch, while the
                // sub-order loop needs the status from before the change.
                var previousStatus = totalOrder.Status;
                if (input.OrderStatus != totalOrder.Status)
                {
                    switch (input.OrderStatus)
                    {
                        case OrderStatus.Cancelled:
                            // Cancelling is allowed only from AwaitingFulfillment.
                            if (totalOrder.Status != OrderStatus.AwaitingFulfillment)
                                return response;

                            #region 取消拼团取消优惠券
                            // If the order used a groupon, the matching user coupon is marked
                            // unused again. That coupon must belong to the current user, be marked
                            // used, and match both the groupon id and the user groupon id.
                            var orderGroupons = await _orderGrouponRepository.GetListAsync(x => x.TotalOrderId == totalOrder.Id).ConfigureAwait(false);
                            var orderGroupon = orderGroupons.FirstOrDefault();
                            if (orderGroupon != null)
                            {
                                var userCoupons = (await _userCouponsRepository.GetListAsync(x => x.UserId == CurrentUser.Id && x.IsUsed == true && x.CouponsId == orderGroupon.GrouponId && x.Id == orderGroupon.UserGrouponId).ConfigureAwait(false)).FirstOrDefault();
                                if (userCoupons != null)
                                {
                                    await _userCouponsManager.UpdateIsUsedAsync(userCoupons, false).ConfigureAwait(false);
                                    await _userCouponsRepository.UpdateAsync(userCoupons).ConfigureAwait(false);
                                }
                                _logger.LogInformation($"-----App：UpdateTotalOrderStatusFunctionAsync，取消订单退回优惠券，TotalOrderId：{totalOrder.Id}，GrouponId：{orderGroupon.GrouponId}");
                            }
                            #endregion

                            await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, input.OrderStatus).ConfigureAwait(false);
                            await _totalOrdersRepository.UpdateAsync(totalOrder).ConfigureAwait(false);
                            break;
                        case OrderStatus.Completed:
                            // Confirming receipt is allowed only from Shipped.
                            if (totalOrder.Status != OrderStatus.Shipped)
                                return response;

                            // The inequality tests are all implied by the final equality. In
                            // effect, completion is blocked only by this user's after-sales orders
                            // for this combined order that are in SupermarketAfterSalesAccepted.
                            var shopAfterSalesOrderList = await _afterSalesOrdersRepository.GetListAsync(x => x.TotalOrderId == totalOrder.Id && x.CreatorId == CurrentUser.Id
                            && x.AfterSaleStatus != ShopAfterSaleStatus.Null && x.AfterSaleStatus != ShopAfterSaleStatus.Closed
                            && x.AfterSaleStatus != ShopAfterSaleStatus.SupermarketProcessingCompletion
                            && x.AfterSaleStatus == ShopAfterSaleStatus.SupermarketAfterSalesAccepted).ConfigureAwait(false);
                            if (shopAfterSalesOrderList.Any())
                                return response;

                            // A request for Completed is stored as Fulfilled, with the sign time
                            // set to now. The sub-orders and goods below copy totalOrder.Status,
                            // so they also become Fulfilled.
                            await _totalOrderManager.UpdateShopTotalOrderSignTime(totalOrder, DateTime.Now).ConfigureAwait(false);
                            await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, OrderStatus.Fulfilled).ConfigureAwait(false);
                            await _totalOrdersRepository.UpdateAsync(totalOrder).ConfigureAwait(false);

                            // Runs after the combined order has been saved as Fulfilled, with only
                            // its id.
                            await ConfirmDistributionOrder(totalOrder.Id).ConfigureAwait(false);
                            break;
                        // Any other requested status changes nothing and returns without setting
                        // Result.
                        default:
                            return response;
                    }

                    var orders = await _ordersRepository.GetListAsync(x => x.TotalOrderId == totalOrder.Id).ConfigureAwait(false);
                    if (orders.Count > 0)
                    {
                        foreach (var order in orders)
                        {
                            // For a cancel, previousStatus is always AwaitingFulfillment at this
                            // point because of the guard above. Each sub-order is passed to
                            // UpdateShopGoodsStockFunctionAsync before its status changes.
                            if (input.OrderStatus == OrderStatus.Cancelled && previousStatus == OrderStatus.AwaitingFulfillment)
                            {
                                await UpdateShopGoodsStockFunctionAsync(order.Id).ConfigureAwait(false);
                                _logger.LogInformation($"-----App：UpdateTotalOrderStatusFunctionAsync，取消订单订单商品还原库存完成，OrderId：{order.Id}");
                            }
                            else if (input.OrderStatus == OrderStatus.Completed)
                            {
                                // Sub-orders take SignTime and FinishTime as they stand on the
                                // combined order after the manager calls above.
                                await _totalOrderManager.UpdateShopOrderSignTime(order, totalOrder.SignTime).ConfigureAwait(false);
                                await _totalOrderManager.UpdateShopOrderFinishTime(order, totalOrder.FinishTime).ConfigureAwait(false);
                            }
                            // The status comes from the updated combined order, so it is either
                            // Cancelled or Fulfilled.
                            await _totalOrderManager.UpdateShopOrderStatus(order, totalOrder.Status).ConfigureAwait(false);
                        }
                        await _ordersRepository.UpdateManyAsync(orders).ConfigureAwait(false);

                        var orderIds = orders.Select(x => x.Id).ToList();
                        // The goods rows of all sub-orders are fetched in one query and saved in
                        // one batch.
                        var orderGoods = await _orderGoodsRepository.GetListAsync(x => orderIds.Contains(x.OrderId)).ConfigureAwait(false);
                        if (orderGoods.Count > 0)
                        {
                            foreach (var orderGood in orderGoods)
                            {
                                await _totalOrderManager.UpdateShopOrderGoodsOrderStatus(orderGood, totalOrder.Status).ConfigureAwait(false);
                            }
                            await _orderGoodsRepository.UpdateManyAsync(orderGoods).ConfigureAwait(false);
                        }
                    }
                }
                response = new UpdateShopOrderStatusResponseDto
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                // The exception is logged and the response as first created is returned, so this
                // method does not throw to its caller.
                _logger.LogError(e, "修改合单状态异常！");
            }
            return response;
        }
    }
}
