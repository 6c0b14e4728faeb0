/*
 * Handles buyer-side steps of a combined shop order, held in the shared order repositories:
 * confirming receipt of a sub-order, returning an order's goods to stock, issuing a short-lived
 * order signature, and starting payment. Receipt confirmation moves down to the sub-order's goods
 * lines and up to its parent total order. The parent is completed, and its distribution confirmed,
 * only when no other sub-order under it is still uncompleted. Payment checks the site, the
 * caller's ownership and the close time, asks the linked-mall service to render an order for
 * externally sourced SKUs, then sends the request to WeChat or BaoFu. Each method catches and logs
 * exceptions and signals failure by returning its default response, so callers must check the
 * result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Helper.Crypt;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Site.Application;

namespace QuaviNia.XTime.Shop.Order
{
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {
        /// <summary>
        /// Confirms receipt of one sub-order for its creator and completes it, its goods lines and,
        /// when it is the last open child, its parent total order. RemoteService(IsEnabled = false)
        /// keeps ABP from exposing it as an HTTP endpoint. UnitOfWork groups its repository writes
        /// into one unit of work.
        /// </summary>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<UpdateShopOrderStatusResponseDto> UpdateOrderStatusFunctionAsync(Guid orderId, UpdateShopOrderStatusRequestDto input)
        {
            // Early exits return this untouched instance, so Result is only set once the method
            // reaches the end without an exception.
            UpdateShopOrderStatusResponseDto response = new UpdateShopOrderStatusResponseDto();
            try
            {
                #region 获取订单详情

                // 声明订单Sql
                Orders? shopOrder = await _ordersRepository.FindAsync(x => x.Id == orderId).ConfigureAwait(false);
                // 校验订单
                if (shopOrder == null)
                {
                    // An unknown order id is not an error here; the caller gets the default
                    // response.
                    return response;
                }
                // 校验订单操作者
                if (shopOrder.CreatorId != CurrentUser.Id)
                {
                    // Only the user who created the sub-order may confirm it.
                    return response;
                }
                #endregion


                #region 处理订单子单状态
                // 校验操作仅能是完成订单操作
                if (input.OrderStatus.Equals(shopOrder.Status) is false
                    && input.OrderStatus.Equals(OrderStatus.Received))
                {
                    // 校验订单状态是否有售后订单，如果有则不处理。
                    List<AfterSalesOrders> shopAfterSalesOrderList = await _afterSalesOrdersRepository.GetListAsync(x => x.TotalOrderId == shopOrder.TotalOrderId
                                                                                                                && x.CreatorId == CurrentUser.Id
                                                                                                                && (x.AfterSaleStatus != OrderAfterSaleStatus.Completed && x.AfterSaleStatus != OrderAfterSaleStatus.Refused && x.AfterSaleStatus != OrderAfterSaleStatus.Canceled && x.AfterSaleStatus == OrderAfterSaleStatus.Pending))
                                                                                    .ConfigureAwait(false);
                    // Taken together, the filter's status conditions keep only after-sale orders
                    // in Pending. Any pending after-sale under the same total order by this user
                    // blocks completion, so nothing is changed.
                    if (shopAfterSalesOrderList.Any())
                    {
                        return response;
                    }


                    // 当前子单修改状态为完成
                    await _totalOrderManager.UpdateShopOrderStatus(shopOrder, OrderStatus.Completed)
                                            .ConfigureAwait(false);
                    // 修改签收时间
                    await _totalOrderManager.UpdateShopOrderSignTime(shopOrder, DateTime.Now)
                                            .ConfigureAwait(false);
                    // Saves the sub-order after the manager has set Completed and the sign time.
                    // This must happen before the sibling query below, which excludes this order
                    // by Id anyway.
                    await _ordersRepository.UpdateAsync(shopOrder)
                                           .ConfigureAwait(false);
                    // Each goods line of this sub-order is moved to Completed to match its parent
                    // sub-order.
                    List<OrderGoods> orderGoods = await _orderGoodsRepository.GetListAsync(x => x.OrderId == shopOrder.Id)
                                                                                               .ConfigureAwait(false);
                    // A sub-order with no goods lines skips the batch update.
                    if (orderGoods.Any())
                    {
                        // Statuses are set one by one in memory, then saved together in one batch
                        // below.
                        foreach (OrderGoods item in orderGoods)
                        {
                            await _totalOrderManager.UpdateShopOrderGoodsOrderStatus(item, OrderStatus.Completed)
                                                    .ConfigureAwait(false);
                        }
                        // One UpdateManyAsync call instead of one write per line.
                        await _orderGoodsRepository.UpdateManyAsync(orderGoods)
                                                   .ConfigureAwait(false);
                    }
                #endregion


                #region 处理合单状态
                    // Guid.Empty means the sub-order has no parent total order, so there is
                    // nothing to roll up.
                    if (shopOrder.TotalOrderId != Guid.Empty)
                    {
                        // 根据合单ID查询对应的子单集合，若有即验证当前合单子单集合中是否含有未完成的子单。
                        List<Orders>? orderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == shopOrder.TotalOrderId
                                                                                    && x.Id != shopOrder.Id)
                                                                                    .ConfigureAwait(false);
                        // 如果合单内存在其他子单，校验其是否全部已完成。
                        if (orderList.Any())
                        {
                            // Counts the completed siblings, which exclude the current sub-order.
                            // Example: 3 siblings, 2 completed gives 2 != 3, so the total order
                            // stays open. With all 3 completed, it is closed below.
                            int complatedOrderCount = orderList.Where(x => x.Status == OrderStatus.Completed)
                                                               .Count();
                            // Only when every other sub-order is already Completed does this one
                            // finish the total order.
                            if (orderList.Count == complatedOrderCount)
                            {
                                // Loads the parent, marks it Completed with a sign time, saves it,
                                // then confirms distribution of earnings for the whole total
                                // order.
                                TotalOrders? totalOrder = await _totalOrdersRepository.GetAsync(shopOrder.TotalOrderId)
                                                                                                       .ConfigureAwait(false);
                                // Distribution is confirmed only after the total order is saved as
                                // Completed.
                                if (totalOrder is not null)
                                {
                                    // 修改合单状态->已完成
                                    await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, OrderStatus.Completed)
                                                            .ConfigureAwait(false);
                                    // 修改签收时间
                                    await _totalOrderManager.UpdateShopTotalOrderSignTime(totalOrder, DateTime.Now)
                                                            .ConfigureAwait(false);
                                    // 修改合单订单
                                    await _totalOrdersRepository.UpdateAsync(totalOrder)
                                                                .ConfigureAwait(false);
                                    // 确认分配收益
                                    await ConfirmDistributionOrder(totalOrder.Id)
                                            .ConfigureAwait(false);
                                }
                            }
                        }
                        else
                        {
                            // No siblings: this sub-order is the only child, so its completion
                            // completes the total order directly.
                            TotalOrders? totalOrder = await _totalOrdersRepository.GetAsync(shopOrder.TotalOrderId)
                                                                                                   .ConfigureAwait(false);
                            // Same completion steps as the sibling branch: status, sign time,
                            // save, then distribution confirmation.
                            if (totalOrder is not null)
                            {
                                // 修改合单状态->已完成
                                await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, OrderStatus.Completed)
                                                        .ConfigureAwait(false);
                                // 修改签收时间
                                await _totalOrderManager.UpdateShopTotalOrderSignTime(totalOrder, DateTime.Now)
                                                        .ConfigureAwait(false);
                                // 修改合单订单
                                await _totalOrdersRepository.UpdateAsync(totalOrder)
                                                            .ConfigureAwait(false);
                                // 确认分配收益
                                await ConfirmDistributionOrder(totalOrder.Id)
                                        .ConfigureAwait(false);
                            }
                        }
                    }
                #endregion
                }

                // Also reached when the requested status equals the current one or is not
                // Received, so a true Result does not by itself mean anything changed.
                response = new UpdateShopOrderStatusResponseDto
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed; the caller sees the default response.
                _logger.LogError(e, "修改子单状态异常！");
            }
            return response;
        }

        /// <summary>
        /// Puts an order's goods back into stock by reversing each line's sale on both its SKU and
        /// its goods record. AllowAnonymous and the lack of any CurrentUser check mean no caller
        /// identity is needed.
        /// </summary>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        [AllowAnonymous]
        public async Task<UpdateShopGoodsStockResponseDto> UpdateShopGoodsStockFunctionAsync(Guid orderId)
        {
            // Stays default if any step throws, so Result reports whether the loop finished.
            UpdateShopGoodsStockResponseDto response = new UpdateShopGoodsStockResponseDto();
            try
            {
                // The order's goods go back into the stock of their SKUs and goods, undoing the stock-out.
                List<OrderGoods> orderGoods = await _orderGoodsRepository.GetListAsync(x => x.OrderId == orderId).ConfigureAwait(false);
                // Example: a line with Count 2 takes an SKU from Stock 10 and SaleOut 5 to Stock
                // 12 and SaleOut 3, and does the same on the goods. Several lines for the same
                // goods each add their own count.
                foreach (OrderGoods item in orderGoods)
                {
                    // SKU and goods are looked up separately so that either one missing does not
                    // stop the other from being restored.
                    GoodsSKU sku = await _goodsSkuRepository.FindAsync(x => x.Id == item.SKUId).ConfigureAwait(false);
                    Goods.Goods goods = await _goodsRepository.FindAsync(x => x.Id == item.GoodsId).ConfigureAwait(false);
                    // A deleted or unknown SKU is skipped silently rather than failing the whole
                    // order.
                    if (sku != null)
                    {
                        sku.Stock += item.Count;
                        sku.SaleOut -= item.Count;
                        await _goodsSkuRepository.UpdateAsync(sku).ConfigureAwait(false);
                    }
                    // Goods-level totals are adjusted by the same count as the SKU, keeping them
                    // in step.
                    if (goods != null)
                    {
                        goods.Stock += item.Count;
                        goods.SaleOut -= item.Count;
                        await _goodsRepository.UpdateAsync(goods).ConfigureAwait(false);
                    }
                }
                // Success is reported only after every line has been processed without an
                // exception.
                response = new UpdateShopGoodsStockResponseDto
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                // On failure the response keeps its default Result, and the exception is only
                // logged.
                _logger.LogError(e, "订单取消商品添加库存异常！");
            }
            return response;
        }

        /// <summary>
        /// 商品下单临时签名生成
        /// </summary>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<string> OrderSignGenerateFunctionAsync(ShopOrderSignGenerateRequestDto input)
        {
            // An empty string is the failure value for every early exit and for exceptions.
            string response = string.Empty;
            try
            {
                Guid? iUserId = _currentUser.Id;
                // Anonymous callers get no signature.
                if (iUserId is null)
                {
                    return response;
                }

                // An empty SKU list skips the duplicate check and signs the user id alone.
                if (input.SkuIds.Count > 0)
                {
                    // Any SKU id that appears more than once rejects the request with an empty
                    // signature.
                    if (input.SkuIds.GroupBy(x => x).Where(x => x.Count() > 1).Count() > 0)
                    {
                        return response;
                    }
                }

                // Sign令牌建立
                string signKey = $"ShopOrderSign:{_currentTenant.Id.ToString()}:{iUserId}";
                // 获取缓存中签名
                string sign = await _distributedCacheExtension.StringGetAsync(signKey)
                                                              .ConfigureAwait(false);
                // The cache key holds only tenant and user, not the SKUs. While a signature is
                // cached, the same value is returned for any SKU list until it expires.
                if (sign.IsNullOrEmpty())
                {
                    // The source string is the user id followed by the SKU GUIDs joined with no
                    // separator, in input order. Reordering the SKUs gives a different signature.
                    string source = iUserId.Value.ToString();
                    if (input.SkuIds.Count > 0)
                    {
                        // The joined SKU GUIDs extend the user id, so the hash covers both.
                        source += string.Join("", input.SkuIds);
                    }
                    // 一级签名
                    string firstSign = MD5Helper.Get32MD5(source);
                    // 二级签名
                    sign = MD5Helper.Get32MD5(firstSign + "YOUR_SIGN_SALT");
                    // 签名缓存设置
                    bool result = await _distributedCacheExtension.StringSetAsync(signKey, sign, TimeSpan.FromSeconds(30))
                                                                  .ConfigureAwait(false);
                    // The signature is only returned if it was cached; the cached entry lives for
                    // 30 seconds.
                    if (result is false)
                    {
                        return response;
                    }
                }

                // 订单下单签名
                response = sign;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "商品下单令牌生成出现异常！");
            }
            return response;
        }

        /// <summary>
        /// 订单支付
        /// </summary>
        public async Task<TotalOrderResponseDto> ShopOrderPayFunctionAsync(ShopOrderPayRequestDto input)
        {
            // An empty response with no Data is the failure value for every early exit,
            // unsupported pay method and exception.
            TotalOrderResponseDto response = new TotalOrderResponseDto();
            try
            {
                #region 校验站点
                // The site code from the request must match a known site before anything else is
                // checked.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.TotalOrderRequestDto.SiteCode)
                                                 .ConfigureAwait(false);
                // Unknown site codes end the request with the empty response.
                if (site is null)
                {
                    return response;
                }
                #endregion

                #region 校验合单信息
                // 合单Sql
                List<TotalOrders> totalOrderSql = await _totalOrdersRepository.GetListAsync(x => x.Id == input.TotalOrderRequestDto.TotalOrderId
                                                                            && x.SiteCode == input.TotalOrderRequestDto.SiteCode && x.CreatorId == CurrentUser.Id)
                                                                .ConfigureAwait(false);
                // Requires a total order that matches the id, the site and the current user as
                // creator. Another user's order yields nothing.
                TotalOrders? totalOrderModel = totalOrderSql.FirstOrDefault();
                if (totalOrderModel is null)
                {
                    return response;
                }
                // An order still Pending after its CloseTime is cancelled instead of paid, and the
                // caller gets the empty response.
                if (totalOrderModel.Status == OrderStatus.Pending && totalOrderModel.CloseTime < DateTime.Now)
                {
                    UpdateShopOrderStatusRequestDto updateShopOrderStatus = new UpdateShopOrderStatusRequestDto
                    {
                        OrderStatus = OrderStatus.Cancelled,
                    };
                    // Cancellation goes through the total-order status method so its follow-up
                    // handling runs, rather than a direct status write.
                    await UpdateTotalOrderStatusFunctionAsync(totalOrderModel.Id, updateShopOrderStatus).ConfigureAwait(false);
                    return response;
                }
                #endregion


                #region 处理LinkedMall下单
                // With no sub-orders the linked-mall step is skipped and payment proceeds
                // directly.
                List<Orders> shopOrderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == totalOrderModel.Id)
                                                                                        .ConfigureAwait(false);
                if (shopOrderList.Any())
                {
                    // 商城订单IDs
                    List<Guid> orderIds = shopOrderList.Select(x => x.Id).ToList();
                    // 根据订单ID获取对应订单中商品详情
                    List<OrderGoods> shopOrderGoodsList = await _orderGoodsRepository.GetListAsync(x => orderIds.Contains(x.OrderId))
                                                                                                      .ConfigureAwait(false);
                    // 获取商品SKU信息
                    List<Guid> skuIds = shopOrderGoodsList.Select(x => x.SKUId)
                                                          .ToList();
                    // Only SKUs with a nonzero LMSkuId come from the linked mall and need an order
                    // rendered there first.
                    List<GoodsSKU> lmGoodsSku = await _goodsSkuRepository.GetListAsync(x => skuIds.Contains(x.Id)
                                                                                        && x.LMSkuId != 0)
                                                                            .ConfigureAwait(false);
                    // If none of the order's SKUs are linked-mall SKUs, no render call is made.
                    if (lmGoodsSku.Any())
                    {
                        // 根据订单ID获取对应订单中商品地址
                        List<OrderAddresses> addressList = await _orderAddressesRepository.GetListAsync(x => orderIds.Contains(x.OrderId))
                                                                                          .ConfigureAwait(false);
                        // 获取商品信息
                        List<Guid> goodsIds = shopOrderGoodsList.Select(x => x.GoodsId)
                                                                .ToList();
                        // Goods are loaded only to supply LMItemId for each rendered SKU. An SKU
                        // whose goods is not found keeps LMItemId unset.
                        List<Goods.Goods> goodsList = await _goodsRepository.GetListAsync(x => goodsIds.Contains(x.Id)
                                                                                                             && x.ItemId != 0)
                                                                                          .ConfigureAwait(false);

                        // One entry per linked-mall SKU, carrying its external id, cost price,
                        // count and item id.
                        List<GoodSkuInfoDto> lmGoodsList = new List<GoodSkuInfoDto>();
                        foreach (GoodsSKU item in lmGoodsSku)
                        {
                            GoodSkuInfoDto lmGoods = new GoodSkuInfoDto
                            {
                                LMSkuId = item.LMSkuId,
                                CostPrice = item.CostPrice,
                            };
                            // Takes the first goods line with this SKU, so if the SKU appears in
                            // two sub-orders only that line's Count is sent.
                            OrderGoods? shopOrderGoods = shopOrderGoodsList.FirstOrDefault(x => x.SKUId == item.Id);
                            if (shopOrderGoods is not null)
                            {
                                // SkuCount stays at its default when no matching goods line is
                                // found.
                                lmGoods.SkuCount = shopOrderGoods.Count;
                            }
                            Goods.Goods? shopGoods = goodsList.FirstOrDefault(x => x.Id == item.GoodsId);
                            if (shopGoods is not null)
                            {
                                lmGoods.LMItemId = shopGoods.LMItemId;
                            }
                            lmGoodsList.Add(lmGoods);
                        }

                        // The shipping address is taken from the first address row across all
                        // sub-orders.
                        string lmRenderDistributionOrderResponse = await _shopLinkedMallAppService.RenderDistributionOrderAsync(new CreateDistributionOrderRequestDto
                        {
                            GoodSkuInfo = lmGoodsList,
                            // 收货人信息
                            ProvinceName = addressList.FirstOrDefault()?.ProvinceName,
                            CityName = addressList.FirstOrDefault()?.CityName,
                            CountyName = addressList.FirstOrDefault()?.CountyName,
                            UserName = addressList.FirstOrDefault()?.UserName,
                            Mobile = addressList.FirstOrDefault()?.Mobile,
                            Address = addressList.FirstOrDefault()?.Address,
                        }).ConfigureAwait(false);

                        // An empty render response aborts payment before any payment request is
                        // made.
                        if (string.IsNullOrEmpty(lmRenderDistributionOrderResponse))
                        {
                            return response;
                        }
                    }
                }
                #endregion


                #region 处理支付
                // The client is found by the request's ClientId code and passed to the payment
                // calls.
                ApplicationClients? applicationClient = await _applicationClientsRepository.FindAsync(x => x.Code == input.TotalOrderRequestDto.ClientId).ConfigureAwait(false);
                // An unknown client code ends the request without payment.
                if (applicationClient == null)
                {
                    return response;
                }

                // Only WeChat and BaoFuWeChat are handled; other methods return the empty
                // response.
                if (input.PayMethod == PayMethod.WeChat)
                {
                    #region 开始微信支付
                    _logger.LogInformation("-----App：ShopOrderPayFunctionAsync，开始合单微信下单！");
                    // Adds the local time to the total number. Example: TotalNo "T100" at 14:05:09
                    // becomes "T100-140509", so payment attempts in different seconds send
                    // different numbers.
                    string totalNo = totalOrderModel.TotalNo + "-" + DateTime.Now.ToString("HHmmss");
                    // Pays the TotalPayMoney of the whole total order in one payment, not per
                    // sub-order.
                    OrderPayResponseDto? payResponsePay = await OrderPayFunctionAsync(totalOrderModel.Id, applicationClient, totalNo, totalOrderModel.TotalPayMoney, "商品下单", "商品").ConfigureAwait(false);
                    // A null payment result is treated as failure and returns the empty response.
                    if (payResponsePay is null)
                    {
                        return response;
                    }
                    _logger.LogInformation("-----App：ShopOrderPayFunctionAsync，合单微信下单完成！");
                    // Only the payment call's Data is returned to the client.
                    response = new TotalOrderResponseDto
                    {
                        Data = payResponsePay.Data
                    };
                    #endregion
                }
                else if (input.PayMethod == PayMethod.BaoFuWeChat)
                {
                    #region 宝付支付

                    // BaoFu payment fills in the caller-supplied unified order request rather than
                    // building a new one.
                    _logger.LogInformation("-----App：ShopOrderPayFunctionAsync，开始合单宝付下单！,UserId:{UserId}", this.CurrentUser.Id);
                    var jvJuHePaymentRequestDto = input.UnifiedOrderCreateRequestDto;
                    // Without the unified order payload there is nothing to submit.
                    if (jvJuHePaymentRequestDto == null)
                        return response;

                    var orderGoods = (await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.OrderId == shopOrderList[0].Id);
                    // The payment body text is fixed regardless of what was ordered.
                    jvJuHePaymentRequestDto.UnifiedOrderCreateDto.PayExtend.Body = "美容产品";

                    // Amounts are sent in cents: 12.34 becomes 1234. Convert.ToInt32 rounds to the
                    // nearest value with ties to even, so 1234.5 becomes 1234.
                    jvJuHePaymentRequestDto.UnifiedOrderCreateDto.TxnAmt = Convert.ToInt32(totalOrderModel.TotalPayMoney * 100);
                    // The transaction time uses local server time as yyyyMMddHHmmss.
                    jvJuHePaymentRequestDto.UnifiedOrderCreateDto.TxnTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                    // TotalAmt comes from TotalAmount, while TxnAmt comes from TotalPayMoney, so
                    // the two can differ.
                    jvJuHePaymentRequestDto.UnifiedOrderCreateDto.TotalAmt = Convert.ToInt32(totalOrderModel.TotalAmount * 100);
                    // Each call gets a new out-trade number from Util.Tools.getId with the "OTN"
                    // prefix, so repeated attempts are distinct payments.
                    jvJuHePaymentRequestDto.UnifiedOrderCreateDto.OutTradeNo = Util.Tools.getId("OTN");
                    var baoFuPayResponse = await OrderBaoFuPayFunctionAsync(applicationClient, jvJuHePaymentRequestDto).ConfigureAwait(false);

                    // The response is logged before the null check, so a failed call also leaves a
                    // log entry.
                    _logger.LogInformation($"-----App：ShopOrderPayFunctionAsync,合单宝付下单完成！Data:{{Data}}", JsonHelper.SerializeObject(baoFuPayResponse));
                    // A null BaoFu response returns the empty response before any record is
                    // written.
                    if (baoFuPayResponse == null)
                    {
                        return response;
                    }
                    //记录订单和聚合订单关系
                    _logger.LogInformation("开始记录订单和商户订单关系");
                    // Stores the pairing of TotalNo and the BaoFu OutTradeNo with Waitpayment
                    // status, linking the total order to this payment attempt.
                    // CurrentUser.Id.Value throws for an anonymous caller, and the outer catch
                    // logs it.
                    var behaviorRecord = await _behaviorRecordManager.CreateAsync(this.CurrentUser.Id.Value, totalOrderModel.TotalNo, baoFuPayResponse.OutTradeNo, PaymentStatus.Waitpayment).ConfigureAwait(false);

                    // The record is inserted before the pay data is returned to the caller.
                    await _behaviorRecordRepository.InsertAsync(behaviorRecord).ConfigureAwait(false);
                    _logger.LogInformation("记录订单和商户订单关系完成");

                    _logger.LogInformation("-----App：ShopOrderPayFunctionAsync，合单宝付下单结束！");
                    // WcPayData is round-tripped through JSON into a string dictionary, so the
                    // client gets flat key/value pay parameters.
                    response = new TotalOrderResponseDto
                    {
                        Data = JsonHelper.DeserializeStringToDictionary<string, string>(JsonHelper.SerializeObject(baoFuPayResponse.ChlRetParam.WcPayData))
                    };

                    #endregion
                }
                else
                {
                    // Any other pay method falls through to the empty response.
                    return response;
                }
                #endregion
            }
            catch (Exception e)
            {
                // Exceptions from any step, including the payment calls, are logged and swallowed;
                // the caller gets the empty response.
                _logger.LogError(e, "订单支付下单异常！");
            }
            return response;
        }
    }
}
