/*
 * Handles order payment: it reads a merged order's payment status for the current user, answers
 * the payment callback, and runs the post-payment steps for paid orders. Those steps push supplier
 * purchase orders for mapped SKUs, adjust promotion stock for goods that reduce stock on payment,
 * and update points-mall activity goods. Each method catches and logs its own exceptions rather
 * than rethrowing, so it returns to its caller normally. The private helpers insert or update with
 * autoSave false, so their writes are saved only when the surrounding unit of work commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Site.Site;
namespace QuaviNia.XTime.Shop.Order;
public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
{
    /// <summary>
    /// Returns a response with default values when the site code is unknown, when no matching total
    /// order exists, or when an exception is thrown.
    /// </summary>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<GetTotalOrderPaymentStatusResponseDto> GetTotalOrderPaymentStatusFunctionAsync(GetTotalOrderPaymentStatusRequestDto input)
    {
        GetTotalOrderPaymentStatusResponseDto response = new GetTotalOrderPaymentStatusResponseDto();
        try
        {
            // The site is only checked for existence; nothing else is read from it.
            var siteModel = await _sitesRepository.FindAsync(e => e.Code == input.SiteCode);
            if (siteModel == null) return response;
            //查询合单支付状态
            var totalOrderModel = (await _totalOrdersRepository.GetListAsync(x => x.Id == input.TotalOrderId && x.SiteCode == input.SiteCode && x.CreatorId == CurrentUser.Id)).FirstOrDefault();
            // Because the query also matches site code and creator, an order id from another site
            // or another user gives the same empty response as a missing id.
            if (totalOrderModel == null) return response;
            response = new GetTotalOrderPaymentStatusResponseDto()
            {
                PaymentStatus = totalOrderModel.PaymentStatus,
                Status = totalOrderModel.Status,
                PayDate = totalOrderModel.PayDate
            };
        }
        catch (Exception ex)
        {
            // The error is logged and swallowed, so the caller gets the response as it stood,
            // which here is the empty one.
            _logger.LogError(ex, $"查询合单支付状态异常！");
        }
        return response;
    }

    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<OrderPayCallbackResponseDto> OrderPayCallbackFunctionAsync(string appId)
    {
        // Answers with the code string SUCCESS, or with FAIL and a logged error if the try block
        // throws.
        OrderPayCallbackResponseDto response = new OrderPayCallbackResponseDto();
        try
        {
            response.code = "SUCCESS";
        }
        catch (Exception ex)
        {
            response.code = "FAIL";
            _logger.LogError(ex, $"支付回调请求接口异常！");
        }
        return response;
    }

    /// <summary>
    /// 支付成功推送供应商分销采购订单
    /// </summary>
    private async Task<bool> LMDistributionOrder(TotalOrders totalOrders, List<Orders> shopOrderList, List<OrderGoods> shopOrderGoodList, OrderPayments orderPayments)
    {
        // The result starts as true and is never reassigned, so the method returns true on every
        // path, including a failed supplier call or a caught exception.
        var result = true;
        try
        {
            List<Guid> skuIds = shopOrderGoodList.Select(x => x.SKUId).ToList();
            // Only SKUs with a nonzero LMSkuId are sent to the supplier; if none of the order's
            // SKUs qualify, nothing is created or logged.
            var lmGoodsSku = await _goodsSkuRepository.GetListAsync(x => skuIds.Contains(x.Id) && x.LMSkuId != 0).ConfigureAwait(false);
            if (lmGoodsSku.Any())
            {
                _logger.LogInformation($"-----App：LMDistributionOrder，支付成功创建分销采购订单开始，TotalOrderId：{totalOrders.Id}！");
                List<Guid> goodsIds = shopOrderGoodList.Select(x => x.GoodsId).ToList();
                // Goods with a nonzero ItemId supply the LMItemId that is copied onto each SKU
                // entry below.
                var lmGoodsList = await _goodsRepository.GetListAsync(x => goodsIds.Contains(x.Id) && x.ItemId != 0).ConfigureAwait(false);
                List<Guid> orderIds = shopOrderList.Select(x => x.Id).ToList();
                var addressList = await _orderAddressesRepository.GetListAsync(x => orderIds.Contains(x.OrderId)).ConfigureAwait(false);
                // These are overwritten for each matched SKU, so after the loop they hold the
                // values from the last SKU that had an order line; orderId is then stored on the
                // record.
                Guid orderId = Guid.Empty;
                string orderNo = string.Empty;
                List<GoodSkuInfoDto> goodsSkuList = new();
                foreach (var item in lmGoodsSku)
                {
                    GoodSkuInfoDto lmGoods = new GoodSkuInfoDto
                    {
                        LMSkuId = item.LMSkuId,
                        CostPrice = item.CostPrice
                    };
                    // Only the first order line for a SKU is used; if one SKU appears in lines
                    // with counts 2 and 3, only 2 is sent.
                    var shopOrderGoods = shopOrderGoodList.Where(x => x.SKUId == item.Id).FirstOrDefault();
                    if (shopOrderGoods != null)
                    {
                        // When no order line matches, SkuCount keeps its default value.
                        lmGoods.SkuCount = shopOrderGoods.Count;
                        orderId = shopOrderGoods.OrderId;
                        orderNo = shopOrderGoods.OrderNo;
                    }
                    var shopGoods = lmGoodsList.Where(x => x.Id == item.GoodsId).FirstOrDefault();
                    if (shopGoods != null)
                    {
                        lmGoods.LMItemId = shopGoods.LMItemId;
                    }
                    goodsSkuList.Add(lmGoods);
                }
                // The address comes from the first address of any order in the total, so the whole
                // purchase order ships to one address; each field is null when no address exists.
                CreateDistributionOrderRequestDto createDistributionOrderRequest = new()
                {
                    GoodSkuInfo = goodsSkuList,
                    TotalNo = totalOrders.TotalNo,
                    ProvinceName = addressList.FirstOrDefault()?.ProvinceName,
                    CityName = addressList.FirstOrDefault()?.CityName,
                    CountyName = addressList.FirstOrDefault()?.CountyName,
                    UserName = addressList.FirstOrDefault()?.UserName,
                    Mobile = addressList.FirstOrDefault()?.Mobile,
                    Address = addressList.FirstOrDefault()?.Address,
                    UserId = totalOrders.CreatorId
                };
                var applyCreateDistributionOrder = await _shopLinkedMallAppService.ApplyCreateDistributionOrderAsync(createDistributionOrderRequest);
                // The request and the supplier response are stored only when the supplier made the
                // purchase order; a failure comes back as an empty string.
                if (!string.IsNullOrEmpty(applyCreateDistributionOrder))
                {
                    _logger.LogInformation($"-----App：LMDistributionOrder，分销采购订单创建，" +
                        $"Request：{Newtonsoft.Json.JsonConvert.SerializeObject(createDistributionOrderRequest)}，" +
                        $"Response：{Newtonsoft.Json.JsonConvert.SerializeObject(applyCreateDistributionOrder)}！");

                    // The record links the total order and the last matched order id to the
                    // serialized request and response. The response is already a string, so it is
                    // stored as a quoted JSON string.
                    var shopLinkedMallDistributionOrders = await _linkedMallDistributionOrdersManager.CreateAsync(totalOrders.Id, orderId,
                        Newtonsoft.Json.JsonConvert.SerializeObject(createDistributionOrderRequest),
                        Newtonsoft.Json.JsonConvert.SerializeObject(applyCreateDistributionOrder)
                        ).ConfigureAwait(false);
                    await _linkedMallDistributionOrdersRepository.InsertAsync(shopLinkedMallDistributionOrders, autoSave: false);
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged, and the method still returns true.
            _logger.LogError(ex, $"支付成功创建分销采购订单异常，TotalOrderId：{totalOrders.Id}！");
        }
        return result;
    }

    /// <summary>
    /// 支付成功扣减库存处理
    /// </summary>
    private async Task GoodStockOut(Guid totalOrderId, List<OrderGoods> shopOrderGoodList)
    {
        // Stock is adjusted only for order lines whose goods reduce stock on payment and whose
        // promotion is a limited-time discount or group buying; other lines are not touched here.
        try
        {
            _logger.LogInformation($"-----App：GoodStockOut，支付成功扣减库存处理开始，TotalOrderId：{totalOrderId}！");
            List<Marketing.Marketing> MarketingList = null;
            // A null MarketingId also passes this filter, because the lifted comparison of null
            // with Guid.Empty is true. Such lines find no promotion below and are skipped.
            List<Guid?> MarketingIds = shopOrderGoodList.Where(x => x.MarketingId != Guid.Empty).Select(x => x.MarketingId).ToList();
            // MarketingList stays null when no line has a promotion id. The loop reads it only for
            // lines that pass the same test, so it is loaded whenever it is read.
            if (MarketingIds.Count > 0)
            {
                MarketingList = await _marketingRepository.GetListAsync(x => MarketingIds.Contains(x.Id)).ConfigureAwait(false);
            }
            List<Guid> goodIds = shopOrderGoodList.Select(x => x.GoodsId).ToList();
            var goods = await _goodsRepository.GetListAsync(x => goodIds.Contains(x.Id)).ConfigureAwait(false);
            if (goods.Count > 0)
            {
                _logger.LogInformation($"-----App：GoodStockOut，支付成功扣减商品库存，TotalOrderId：{totalOrderId}！");
                foreach (var orderGoods in shopOrderGoodList)
                {
                    var good = goods.Where(x => x.Id == orderGoods.GoodsId).FirstOrDefault();
                    if (good != null)
                    {
                        if (good.ReduceStockType == ReduceStockType.OrderPay)
                        {
                            if (orderGoods.MarketingId != Guid.Empty)
                            {
                                var MarketingInfo = MarketingList.Where(x => x.Id == orderGoods.MarketingId).FirstOrDefault();
                                if (MarketingInfo != null)
                                {
                                    // Lines with other promotion types get no adjustment at
                                    // payment in this method.
                                    if (MarketingInfo.Type == ShopMarketingType.LimitedTimeDiscount || MarketingInfo.Type == ShopMarketingType.GroupBuying)
                                    {
                                        NewShopOrderGoodsDto goodSkuInfo = new NewShopOrderGoodsDto()
                                        {
                                            MarketingId = orderGoods.MarketingId.Value,
                                            GoodsId = orderGoods.GoodsId,
                                            SkuId = orderGoods.SKUId,
                                            SkuCount = orderGoods.Count
                                        };
                                        // Adjustments run one line at a time, each awaited before
                                        // the next line starts.
                                        var MarketingResponse = await MarketingGoodsStockAdjustmentAsync(goodSkuInfo, GoodsStockAdjustmentType.Payment);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            _logger.LogInformation($"-----App：GoodStockOut，支付成功扣减库存结束，TotalOrderId：{totalOrderId}");
        }
        catch (Exception ex)
        {
            // An exception stops the loop, so later lines are not adjusted; it is logged rather
            // than rethrown.
            _logger.LogError(ex, $"支付成功扣减库存异常，TotalOrderId：{totalOrderId}！");
        }
    }

    /// <summary>
    /// 积分商城相关处理
    /// </summary>
    private async Task PointMallOrderCallback(Guid totalOrderId, Orders orders)
    {
        // Only the first points-mall activity order for this order is used, and only its one
        // activity goods row is updated.
        try
        {
            _logger.LogInformation($"-----App：PointMallOrderCallback，支付成功积分商城处理开始，TotalOrderId：{totalOrderId}");
            var shopPointsMallActivityOrderList = await _pointsMallActivityOrderRepository.GetListAsync(x => x.OrderId == orders.Id).ConfigureAwait(false);
            var pointMallActivityOrders = shopPointsMallActivityOrderList.FirstOrDefault();
            if (pointMallActivityOrders != null)
            {
                var shopPointsMallActivityGoods = (await _pointsMallActivityGoodsRepository.GetListAsync(x => x.Id == pointMallActivityOrders.ActivityGoodsId).ConfigureAwait(false)).FirstOrDefault();
                if (shopPointsMallActivityGoods != null)
                {
                    // The manager call comes before UpdateAsync so that whatever it sets on the
                    // entity is part of the update saved with the unit of work.
                    await _pointsMallActivityGoodsManager.UpdateRemainderCount(shopPointsMallActivityGoods).ConfigureAwait(false);
                    await _pointsMallActivityGoodsRepository.UpdateAsync(shopPointsMallActivityGoods, autoSave: false);
                    _logger.LogInformation($"-----App：PointMallOrderCallback，支付成功积分商城，修改活动商品剩余数量，TotalOrderId：{totalOrderId}，OrderId：{orders.Id}，ActivityId：{shopPointsMallActivityGoods.ActivityId}，ActivityGoodsId：{shopPointsMallActivityGoods.Id}");
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so payment handling continues without the
            // points-mall update.
            _logger.LogError(ex, $"支付成功积分商城处理异常，TotalOrderId：{totalOrderId}");
        }
    }
}
