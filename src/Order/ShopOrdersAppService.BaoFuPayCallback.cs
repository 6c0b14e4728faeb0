/*
 * Handles a payment-result notification for a combined (total) order. It first finds the pay
 * behaviour record by merchant trade number across all tenants, and stops early if that record is
 * already paid or the total order is no longer waiting for payment. It then switches to the
 * order's tenant and maps the transaction state onto a payment status. That status is copied from
 * the total order down to its sub-orders and their goods, a payment row is inserted and the
 * behaviour record is updated. On success it also calls MarketingOrder and LMDistributionOrder,
 * deducts stock, runs the point-mall callback and writes a Redis stream entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;

namespace QuaviNia.XTime.Shop.Order
{
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {
        /// <summary>
        /// 处理微信支付回调服务
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public async Task<ShopOrderPayBfCallBackResponseDto> OrderPayCallbackBaoFuFunctionAsync(ShopOrderPayBfCallBackRequestDto input)
        {
            // Every early exit and the catch return this response as first created, so for an
            // ignored or failed callback UserId and TotalOrderId are left unset.
            ShopOrderPayBfCallBackResponseDto response = new ShopOrderPayBfCallBackResponseDto();
            try
            {
                OrderUserPayBehaviorRecord payBehaviorRecord;
                TotalOrders totalOrder;
                _logger.LogInformation("-----App：OrderPayCallbackBaoFuFunctionAsync Begin input:{content}", JsonHelper.SerializeObject(input));
                // Only the total order's TenantId replaces this start value, and every path that
                // finds no order returns before Change is reached.
                Guid? tenantId = Guid.Empty;
                // Tenant filtering is off so the record can be found from a callback that carries
                // no tenant context; leaving the block restores it, and later queries run under
                // the tenant set by Change.
                using (_dataFilter.Disable<IMultiTenant>())
                {
                    //查询用户支付行为记录表
                    payBehaviorRecord = await _behaviorRecordRepository.FindAsync(x => x.OutTradeNumber == input.OutTradeNo);
                    if (payBehaviorRecord == null)
                    {
                        _logger.LogError("-----App：OrderPayCallbackBaoFuFunctionAsync，未找到订单与商户订单关系{OutTradeNo}", input.OutTradeNo);
                        return response;
                    }
                    // A record already marked Paid returns at once. A repeated notification for
                    // the same OutTradeNo therefore does not update orders, insert a second
                    // payment row or deduct stock again.
                    if (payBehaviorRecord.Status == PaymentStatus.Paid)
                    {
                        return response;
                    }
                    //查询合单订单
                    totalOrder = await _totalOrdersRepository.FindAsync(x => x.TotalNo == payBehaviorRecord.BusinessNo);
                    // Only an order still in WaitForPayment goes on; a missing or already advanced
                    // order turns the callback into a no-op.
                    if (totalOrder == null || totalOrder.Status != OrderStatus.WaitForPayment)
                    {
                        return response;
                    }
                    tenantId = totalOrder.TenantId;
                }
                _currentTenant.Change(tenantId);
                _logger.LogInformation("-----App：OrderPayCallbackBaoFuFunctionAsync，回调支付状态：TxnState：" + input.TxnState + "！");
                //添加微信支付结果通知数据
                PaymentStatus payStatus = PaymentStatus.Abnormal;
                // Only "SUCCESS" and "PAY_ERROR" are recognised. Any other state, null included,
                // falls to Abnormal.
                switch (input.TxnState)
                {
                    case "SUCCESS":
                        payStatus = PaymentStatus.Paid;
                        break;
                    case "PAY_ERROR":
                        payStatus = PaymentStatus.PayError;
                        break;
                    default:
                        payStatus = PaymentStatus.Abnormal;
                        break;
                }
                // The pay date is the server's local time, not a time from the notification, and
                // it is set for every status, so a failed payment also gets a pay date.
                await _totalOrderManager.UpdateShopTotalOrderPayDate(totalOrder, DateTime.Now);
                await _totalOrderManager.UpdateShopTotalOrderPaymentStatus(totalOrder, payStatus);
                // The order moves to PendingDelivery only on success; otherwise it stays in
                // WaitForPayment and the payment status records the outcome.
                if (payStatus == PaymentStatus.Paid)
                {
                    await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, OrderStatus.PendingDelivery);
                }
                await _totalOrdersRepository.UpdateAsync(totalOrder);
                _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，支付回调修改订单状态完成，TotalOrderId：{totalOrder.Id}，PaymentStatus：{payStatus}，OrderStatus：{totalOrder.Status}，PayDate：{totalOrder.PayDate}！");

                List<Orders> shopOrderList = null;
                List<OrderGoods> shopOrderGoodList = null;
                // Sub-orders copy pay date, payment status and order status from the total order,
                // which is why the total order has to be updated first.
                shopOrderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == totalOrder.Id);
                if (shopOrderList.Count > 0)
                {
                    foreach (var item in shopOrderList)
                    {
                        await _totalOrderManager.UpdateShopOrderPayDate(item, totalOrder.PayDate);
                        await _totalOrderManager.UpdateShopOrderPaymentStatus(item, totalOrder.PaymentStatus);
                        await _totalOrderManager.UpdateShopOrderStatus(item, totalOrder.Status);
                        _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，支付回调修改子单信息，OrderId：{item.Id}，PaymentStatus：{totalOrder.PaymentStatus}，OrderStatus：{totalOrder.Status}，PayDate：{totalOrder.PayDate}！");
                    }
                    await _ordersRepository.UpdateManyAsync(shopOrderList);

                    var shopOrderIds = shopOrderList.Select(x => x.Id).ToList();
                    // Goods are loaded only when sub-orders exist; with no sub-orders
                    // shopOrderGoodList stays null.
                    shopOrderGoodList = await _orderGoodsRepository.GetListAsync(x => shopOrderIds.Contains(x.OrderId));
                    if (shopOrderGoodList.Count > 0)
                    {
                        foreach (var item in shopOrderGoodList)
                        {
                            await _totalOrderManager.UpdateShopOrderGoodsOrderStatus(item, totalOrder.Status);
                        }
                        await _orderGoodsRepository.UpdateManyAsync(shopOrderGoodList);
                        _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，支付回调修改订单商品信息，TotalOrderId：{totalOrder.Id}，OrderStatus：{totalOrder.Status}！");
                    }
                }
                // Convert.ToInt32 must turn SuccAmt into a whole number. A value it cannot convert
                // throws into the catch, and by then the orders and goods have already been saved
                // with the new status.
                var shopOrderPayment = await _orderPaymentManager.CreateAsync(totalOrder.Id, input.TradeNo, Convert.ToInt32(input.SuccAmt), payStatus, DateTime.Now);
                await _orderPaymentsRepository.InsertAsync(shopOrderPayment);
                _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，保存微信支付信息，TotalOrderId：{totalOrder.Id}，TransactionId：{input.TradeNo}！");
                //修改用户支付行为记录表
                await _behaviorRecordManager.SetStatus(payBehaviorRecord, payStatus);
                await _behaviorRecordManager.SetLastModifyTime(payBehaviorRecord, DateTime.Now);
                await _behaviorRecordRepository.UpdateAsync(payBehaviorRecord);
                _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，修改用户支付行为记录，OutTradeNumber：{input.OutTradeNo}，PaymentStatus：{payStatus}！");

                if (payStatus == PaymentStatus.Paid)
                {
                    _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，支付成功后续处理，TotalOrderId：{totalOrder.Id}，PaymentStatus：{payStatus}！");
                    //处理营销合单处理
                    var MarketingGoods = shopOrderGoodList.Where(x => x.MarketingId != null && x.MarketingId != Guid.Empty).ToList();
                    if (MarketingGoods.Count > 0)
                    {
                        await MarketingOrder(totalOrder);
                        _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，合单商品营销活动处理完成，TotalOrderId：{totalOrder.Id}！");
                    }
                    //支付完成后变更采购单和采购单商品
                    var isAfterSale = await LMDistributionOrder(totalOrder, shopOrderList, shopOrderGoodList, shopOrderPayment);
                    if(isAfterSale)
                    {
                        _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，分销采购订单成功，执行后续流程，TotalOrderId：{totalOrder.Id}！");
                        if (shopOrderGoodList.Count > 0)
                        {
                            await GoodStockOut(totalOrder.Id, shopOrderGoodList);
                            _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，支付成功库存扣减完成，TotalOrderId：{totalOrder.Id}！");
                        }
                        //商城下单回调
                        var pointMallOrder = shopOrderList.Where(x => x.OrderSource == OrderSource.PointMall).FirstOrDefault();
                        if (pointMallOrder != null)
                        {
                            await PointMallOrderCallback(totalOrder.Id, pointMallOrder);
                            _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，支付成功积分订单处理完成，TotalOrderId：{totalOrder.Id}！");
                        }
                        // The total order id goes onto the ShopTotalOrderStreamKey stream only
                        // after the stock and point-mall steps have finished without throwing.
                        await _distributedCacheExtension.StreamAddManyAsync("ShopTotalOrderStreamKey", new List<NameValueEntry>()
                        {
                            new NameValueEntry("ShopTotalOrderId",totalOrder.Id.ToString()),
                        });
                        _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，支付成功写入Redis完成，TotalOrderId：{totalOrder.Id}！");
                    }
                    else
                    {
                        _logger.LogInformation($"-----App：OrderPayCallbackBaoFuFunctionAsync，分销采购订单失败，系统发起售后退款成功，不执行后续流程，TotalOrderId：{totalOrder.Id}！");
                    }
                }
                // Only a callback that got this far, whether the payment succeeded or not, returns
                // the creator id and total order id.
                response = new ShopOrderPayBfCallBackResponseDto()
                {
                    UserId=totalOrder.CreatorId,
                    TotalOrderId=totalOrder.Id,
                };
                return response;
            }
            catch (Exception e)
            {
                // Exceptions are logged and never passed to the caller, which gets the response as
                // it stood.
                _logger.LogError(e,"支付回调请求接口异常！");
                return response;
            }
        }
        /// <summary>
        /// 营销活动商品库存调整
        /// </summary>
        /// <param name="goodSkuInfo"></param>
        /// <param name="Type">操作类型</param>
        private async Task<string> MarketingGoodsStockAdjustmentAsync(NewShopOrderGoodsDto goodSkuInfo, GoodsStockAdjustmentType Type)
        {
            // Every path returns this empty string, so the result of the adjustment shows only in
            // the logs.
            string response = string.Empty;
            try
            {
                // A marketing goods row must match marketing, goods and SKU id together. If
                // several match, the first is used; if none match, nothing changes.
                var goodsInfo = (await _marketingGoodsRepository.GetListAsync(x =>x.MarketingId==goodSkuInfo.MarketingId && x.GoodsId == goodSkuInfo.GoodsId && x.SkuId == goodSkuInfo.SkuId)).FirstOrDefault();
                if (goodsInfo == null)
                {
                    return response;
                }
                // SkuCount and Type go to the manager, which applies the adjustment to the entity;
                // the entity is then saved.
                await _marketingGoodsManager.UpdateStockAsync(goodsInfo, goodSkuInfo.SkuCount, Type);
                await _marketingGoodsRepository.UpdateAsync(goodsInfo);
                _logger.LogInformation($"-----App：MarketingGoodsStockAdjustmentAsync，活动商品库存调整完成，GoodSkuInfo：{JsonConvert.SerializeObject(goodSkuInfo)}，Type：{Type}！");
            }
            catch (Exception e)
            {
                // A stock adjustment failure is logged and swallowed, so it never stops the
                // caller.
                _logger.LogError(e, "活动商品库存调整异常！");
            }
            return response;
        }
        /// <summary>
        /// 分销采购单确认收货
        /// </summary>
        /// <param name="TotalOrderId"></param>
        /// <returns></returns>
        private async Task ConfirmDistributionOrder(Guid TotalOrderId)
        {
            try
            {
                var res = await _linkedMallProcureGoodsRepository.GetQueryableAsync();
                // Only the first procurement goods row for the total order is used, and its
                // DistributionTradeId picks out the purchase to confirm.
                LinkedMallProcureGoods shopLinkedMallProcureGoods = res.Where(x=>x.TotalOrderId== TotalOrderId).FirstOrDefault();
                if (shopLinkedMallProcureGoods != null)
                {
                    var info = await _shopLinkedMallAppService.ConfirmDisburse4DistributionAsync(shopLinkedMallProcureGoods.DistributionTradeId);
                    // A null or empty result from the confirmation call is treated as failure and
                    // logged; any other string counts as success.
                    if (string.IsNullOrEmpty(info))
                    {
                        _logger.LogError($"分销采购订单确认收货异常，TotalOrderId：{TotalOrderId}，错误信息：{info}");
                    }
                }
            }
            catch (Exception e)
            {
                // Confirmation errors are logged, not rethrown, so a failed confirmation never
                // reaches the caller.
                _logger.LogError(e,$"分销采购订单确认收货异常，TotalOrderId：{TotalOrderId}！");
            }
        }
    }
}
