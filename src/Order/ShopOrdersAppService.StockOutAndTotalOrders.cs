/*
 * Handles the stock-out, referral and payment steps of placing shop orders, plus reading and
 * paying merged (total) orders. ShopGoodsStockOutFunctionAsync and OrderDistribution change
 * entities in memory and then save them in one batch per repository; they return an empty string
 * on success and a message on failure. TotalOrderFunctionAsync checks a total order for the
 * current user and closes it if its time has run out. Otherwise it sends a LinkedMall distribution
 * order for linked SKUs and then takes the payment data from OrderPayFunctionAsync. The other
 * order-entry and query methods catch their exceptions, log them and return an empty response DTO.
 */
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using RedLockNet;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.BaoFu.Payment;
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.User;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// 订单服务
    /// </summary>
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {
        /// <summary>
        /// 商城商品库存出库
        /// </summary>
        /// <param name="SkuListInfo">SKU信息</param>
        private async Task<string> ShopGoodsStockOutFunctionAsync(List<NewShopOrderGoodsDto> SkuListInfo, OrderSource orderSource)
        {
            // Distinct codes are used only to load the SKUs in one query. Repeated lines for one
            // SKU stay in SkuListInfo and are each deducted later.
            var shopGoodsSkuCodes = SkuListInfo.Select(x => x.SkuCode).Distinct().ToList();

            // An empty request yields no codes, so it fails here with the generic goods-error
            // message. Any non-empty return value from this method means failure.
            if (!shopGoodsSkuCodes.Any() || !SkuListInfo.Any())
            {
                return "商品信息错误";
            }

            // If only some codes match, the missing ones are not caught here; they fail one line
            // at a time in the deduction loop below.
            var shopGoodsSkus = await _goodsSkuRepository.GetListAsync(x => shopGoodsSkuCodes.Contains(x.Code))
                .ConfigureAwait(false);

            if (!shopGoodsSkus.Any())
            {
                _logger.LogInformation(
                    $"-----ShopGoodsStockOutFunctionAsync，下单商品出库失败！下单商品SKUCode：{string.Join(',', shopGoodsSkuCodes)}，用户Id：{base.CurrentUser.Id}！");

                return "商品信息错误";
            }

            // These are the goods that own the matched SKUs. They are used to load the goods and
            // to check purchase caps.
            var goodsIds = shopGoodsSkus.Select(x => x.GoodsId).Distinct().ToList();

            var shopGoods = await _goodsRepository.GetListAsync(x => goodsIds.Contains(x.Id))
                .ConfigureAwait(false);

            if (!shopGoods.Any())
            {
                _logger.LogInformation(
                    $"-----ShopGoodsStockOutFunctionAsync，下单商品出库失败！下单商品SKUCode：{string.Join(',', shopGoodsSkuCodes)}，用户Id：{base.CurrentUser.Id}！");

                return "商品信息错误";
            }

            // Reassigned so that only goods ids that really exist are used in the sold-count query
            // below.
            goodsIds = shopGoods.Select(x => x.Id).Distinct().ToList();

            // ValidVolume is used as a per-buyer purchase cap. Goods whose value is null or not
            // positive are never checked against a cap.
            var goodsValidVolumes = shopGoods.Where(x => x.ValidVolume != null && x.ValidVolume > 0).Select(x => new
            {
                goodsId = x.Id,
                validVolume = x.ValidVolume
            }).ToList();

            if (goodsValidVolumes.Any())
            {
                foreach (var goods in goodsValidVolumes)
                {
                    // Only the current user's orders with source Shop that are not Closed are
                    // counted, whatever orderSource this call was given.
                    var orders =
                        await _ordersRepository.GetListAsync(x =>
                            x.CreatorId == CurrentUser.Id && x.OrderSource == OrderSource.Shop &&
                            x.Status != OrderStatus.Closed);

                    // A buyer with no such orders has sold none, and the request alone is held
                    // against the cap.
                    {
                        // An empty id list makes the next query match no lines, so soldCount
                        // becomes 0.
                        var orderIds = orders.Select(t => t.Id).Distinct().ToList();

                        // The goods-id condition narrows the lines to this one goods. The
                        // goodsIds.Contains test is already met by any line that passes that
                        // condition.
                        var soldOrderGoodsList = await _orderGoodsRepository.GetListAsync(x =>
                            orderIds.Contains(x.OrderId) && goodsIds.Contains(x.GoodsId) && x.GoodsId == goods.goodsId);

                        var soldCount = soldOrderGoodsList.Sum(x => x.Count);
                        // Every request line of this goods counts, whichever of its SKUs it names.
                        var count = SkuListInfo.Where(x => x.GoodsId == goods.goodsId).Sum(x => x.SkuCount);

                        // Cap 5 with 3 already bought: a request for 3 gives 5-3-3 = -1 and is
                        // rejected, while a request for 2 gives 0 and passes.
                        if (goods.validVolume - soldCount - count < 0)
                        {
                            _logger.LogInformation($"-----ShopGoodsStockOutFunctionAsync，商品下单数量超出最大下单数量：goodsId：{goods.goodsId}，用户Id：{base.CurrentUser.Id}！");

                            return "商品信息错误";
                        }
                    }
                }
            }

            //校验活动库存
            if (orderSource == OrderSource.PingTuanActivity)
            {
                // Lines are grouped by goods and SKU so each pair is checked once with its total.
                // Lines of 1 and 2 for one SKU become one entry with GoodsCount 3.
                var orderPingTuanActivityStockOutInput = SkuListInfo
                    .GroupBy(x => new { x.GoodsId, x.SkuId })
                    .Select(g => new OrderPingTuanActivityStockOutInput
                    {
                        GoodsId = g.Key.GoodsId,
                        SkuId = g.Key.SkuId,
                        GoodsCount = g.Sum(x => x.SkuCount)
                    })
                    .ToList();

                // The value returned by the activity stock check is not read here, and the
                // deduction continues after it.
                await _pingTuanActivityAppService.CheckPingTuanActivityStockStatusAsync(orderPingTuanActivityStockOutInput)
                    .ConfigureAwait(false);
            }

            // Both lists collect the changed entities so they can be saved together after every
            // line has passed.
            var shopGoodsList = new List<Goods.Goods>();
            var shopGoodsSkuList = new List<GoodsSKU>();

            foreach (var skuInfo in SkuListInfo)
            {
                // The stock test uses the SKU entity that earlier lines have already reduced, so
                // repeated lines for one SKU share one stock figure. With stock 5, lines of 3 and
                // 3 leave 2 after the first line, and the second line fails.
                var skuInfoModel = shopGoodsSkus.FirstOrDefault(x => x.Code == skuInfo.SkuCode);

                // A failure here returns before either UpdateManyAsync call runs.
                if (skuInfoModel == null || skuInfoModel.Stock < skuInfo.SkuCount)
                {
                    _logger.LogInformation(
                        $"-----ShopGoodsStockOutFunctionAsync，下单商品出库失败！下单商品库存不足，出库失败，SKU编码：{skuInfo.SkuCode}，用户Id：{base.CurrentUser.Id}！");

                    return "商品库存不足";
                }

                // Stock goes down and SaleOut goes up by the same count, so their sum stays the
                // same.
                skuInfoModel.Stock -= skuInfo.SkuCount;
                skuInfoModel.SaleOut += skuInfo.SkuCount;

                // The SKU entity is added once per line. Unlike the goods list, this list is not
                // reduced to one entry per SKU before the update.
                shopGoodsSkuList.Add(skuInfoModel);

                // The owning goods is loaded once per line, not once per goods.
                var shopGoodsModel = await _goodsRepository.FindAsync(x => x.Id == skuInfoModel.GoodsId)
                    .ConfigureAwait(false);

                if (shopGoodsModel == null)
                {
                    _logger.LogInformation(
                        $"-----ShopGoodsStockOutFunctionAsync，下单商品出库失败！下单商品所属商品，出库失败，所属商品Id：{skuInfoModel.GoodsId}，用户Id：{base.CurrentUser.Id}！");

                    return "商品信息错误";
                }

                // The goods totals change by the same count as the SKU, so a goods' stock falls by
                // the sum of all its SKU lines.
                shopGoodsModel.Stock -= skuInfo.SkuCount;
                shopGoodsModel.SaleOut += skuInfo.SkuCount;

                shopGoodsList.Add(shopGoodsModel);
            }

            if (shopGoodsList.Any())
            {
                // The same goods appears once per SKU line, as one tracked entity that already holds every
                // line's change, so the list is reduced to one entry per goods before the batch update.
                shopGoodsList = shopGoodsList.DistinctBy(g => g.Id).ToList();
            }

            // Goods are saved before SKUs. Any exception from either save is reported as a stock
            // shortage, not as a general error.
            try
            {
                await _goodsRepository.UpdateManyAsync(shopGoodsList);

                await _goodsSkuRepository.UpdateManyAsync(shopGoodsSkuList);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"-----ShopGoodsStockOutFunctionAsync，下单商品库存更新失败！用户Id：{base.CurrentUser.Id}！");

                return "商品库存不足";
            }


            // Reached only after both batch updates succeed. The request and both changed lists
            // are logged for tracing.
            _logger.LogInformation(
                $"-----ShopGoodsStockOutFunctionAsync，下单商品出库完成，订单自动通过审核，商品信息：{JsonHelper.SerializeObject(SkuListInfo)}，shopGoodsList：{JsonHelper.SerializeObject(shopGoodsList)}，staffGoodsList：{JsonHelper.SerializeObject(shopGoodsSkuList)}，用户Id：{base.CurrentUser.Id}！");

            // An empty string tells the caller that the stock-out succeeded.
            return string.Empty;
        }

        /// <summary>
        /// 线报商品订单分销处理
        /// </summary>
        private async Task<string> OrderDistribution(List<OrderGoods> insertShopOrderGoods, string distributionUserCode, Guid groupSolitaireId)
        {
            // The message stays empty for every skipped line as well as on success. Only a failed
            // save sets it.
            string message = String.Empty;

            // These are the buyer ids of the order lines, used to look up any referrer a buyer is
            // already bound to.
            var shopGoodsUserIds = insertShopOrderGoods.Select(x => x.UserId).Distinct().ToList();

            // With no buyers the method returns the empty message, which is the same result as
            // success.
            if (!shopGoodsUserIds.Any())
            {
                _logger.LogInformation(
                    $"-----OrderDistribution，订单分销失败！Id为空！{JsonHelper.SerializeObject(shopGoodsUserIds)}！");

                return message;
            }

            // The setting holds comma-separated tier values: the first entry is the first-tier
            // value and the second is the second-tier value, for example "3,1".
            var wechatDistributionLevelNumber =
                await SettingManager.GetOrNullAsync(AppSettingNames.WechatDistributionLevelNumber);//获取设置分销级别代码

            // Buyers are loaded once, before the loop, and are used both to keep existing bindings
            // and to find referrers.
            var shopGoodsUserInfo =
                await _usersRepository.GetListAsync(x => shopGoodsUserIds.Contains(x.Id));

            var userModelList = new List<Domain.Users.Users>();

            foreach (var orderGoods in insertShopOrderGoods)
            {
                // The referral code is the same for every line, so a blank code skips all lines.
                // The save below still runs with the lines unchanged and no users.
                if (string.IsNullOrWhiteSpace(distributionUserCode))
                {
                    continue;
                }

                // The decoded code is split on '_' and its second part is read as the referrer's
                // user id. Guid.Parse throws if that part is not a GUID, and the call is outside
                // the try block below.
                var distributionCodeArr = LoginHelper.DecryptDataBase64Decode(distributionUserCode).Split('_');

                if (distributionCodeArr.Length <= 1)
                {
                    continue;
                }

                var distributionUserId = Guid.Parse(distributionCodeArr[1]);

                // A buyer who uses their own referral code earns no commission on that line.
                if (distributionUserId == orderGoods.UserId)
                {
                    continue;
                }


                var wechatDistributionLevelArray = wechatDistributionLevelNumber.Split(',');


                // A setting with fewer than two entries skips every line, because the setting does
                // not change inside the loop.
                if (wechatDistributionLevelArray.Length < 2)
                {
                    continue;
                }

                // Both tier values are written onto the line, but only the first-tier value is
                // used in the commission below.
                var tierDistribution = Convert.ToInt32(wechatDistributionLevelArray[0]);
                var secondTierDistribution = Convert.ToInt32(wechatDistributionLevelArray[1]);
                orderGoods.TierDistribution = tierDistribution;
                orderGoods.SecondTierDistribution = secondTierDistribution;
                // Commission is the line total times the first-tier value, a whole percent. A
                // TotalMoney of 50.00 with a tier value of 3 gives 1.50.
                var orderGoodsCommissionMoney = orderGoods.TotalMoney * tierDistribution / 100;   //返钱

                // A buyer already bound to a different first referrer keeps that referrer. The
                // decoded referrer is replaced, but the commission stays the same.
                if (shopGoodsUserInfo.Any())
                {
                    var orderGoodsUserModel =
                        shopGoodsUserInfo.Where(x => x.Id == orderGoods.UserId).FirstOrDefault();

                    if (orderGoodsUserModel != null)
                    {
                        // An empty GUID is treated as not yet bound, so the decoded referrer is
                        // used.
                        if (orderGoodsUserModel.FirstDistributionUserId != default(Guid) &&
                            orderGoodsUserModel.FirstDistributionUserId != distributionUserId)
                        {
                            distributionUserId = orderGoodsUserModel.FirstDistributionUserId;
                        }
                    }
                }

                // The referrer, the group solitaire id and the commission are written onto the
                // line and saved with the batch update below.
                orderGoods.FirstDistributionUserId = distributionUserId;
                orderGoods.GroupSolitaireId = groupSolitaireId;
                orderGoods.ReturnableMoney = orderGoodsCommissionMoney;

                // The referrer is looked up among the users of these order lines first, then in
                // the users, so their counters change whoever they are.
                var orderGoodsDistributionUserModel =
                    shopGoodsUserInfo.Where(x => x.Id == orderGoods.FirstDistributionUserId).FirstOrDefault()
                    ?? await _usersRepository.FindAsync(x => x.Id == orderGoods.FirstDistributionUserId);

                // The referrer's SubordinateNumber goes up once per order line, not once per
                // buyer, so an order with two lines adds 2. The same user entity can be added to
                // userModelList more than once.
                if (orderGoodsDistributionUserModel != null)
                {
                    orderGoodsDistributionUserModel.SubordinateNumber += 1;
                    orderGoodsDistributionUserModel.CommissionableMoney += orderGoodsCommissionMoney;
                    userModelList.Add(orderGoodsDistributionUserModel);
                }
            }

            // The lines are saved first, then the users. An exception from either save returns the
            // network-error message instead of throwing.
            try
            {
                await _orderGoodsRepository.UpdateManyAsync(insertShopOrderGoods);
                await _usersRepository.UpdateManyAsync(userModelList);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"-----线报订单分销数据修改应用异常！");
                message = "网络异常，请稍后重试！";
                return message;
            }

            return message;
        }
        /// <summary>
        /// 创建抽奖奖品订单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private async Task<CreateShopOrderResponseDto> CreateProbabilityGameOrderFunctionAsync(CreateShopOrderRequestDto input)
        {
            var response = new CreateShopOrderResponseDto();
            try
            {
                // The record must belong to the current user, match both the game id and the
                // record id in the request, and be a real or virtual prize.
                var probabilityGameRecordsList = await _probabilityGameRecordsRepository.GetListAsync(x =>
                    x.UserId == CurrentUser.Id && x.GameId == input.GamePrizeOrder.GameId &&
                    x.Id == input.GamePrizeOrder.RecordId && (x.PrizeType == PrizeType.RealPrize || x.PrizeType == PrizeType.VirtualPrize)).ConfigureAwait(false);

                var probabilityGameRecordsModel = probabilityGameRecordsList.FirstOrDefault();

                if (probabilityGameRecordsModel == null)
                {
                    return response;
                }

                // A prize that has already been received is not ordered again; the empty response
                // is returned.
                if (probabilityGameRecordsModel.Status == PrizeReceiveStatus.Received)
                {
                    return response;
                }

                // The prize maps to exactly one unit of the SKU named by the record's RelateId. If
                // RelateId has no value, .Value throws, and the catch below handles it.
                var SkuList = new List<ShopOrderGoodsSkuDto>()
                {
                    new ShopOrderGoodsSkuDto()
                    {
                        SkuId = probabilityGameRecordsModel.RelateId.Value,
                        SkuGoodsCount = 1
                    }
                };

                // The prize SKU is validated against the request's order source, and the result is
                // logged as complete.
                var shopGoodSkus = await CheckShopGoodsFunctionAsync(SkuList, input.OrderSource).ConfigureAwait(false);

                _logger.LogInformation($"-----App：CreateProbabilityGameOrderFunctionAsync，下单商品校验完成，UserId：{base.CurrentUser.Id}！");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "创建抽奖奖品订单异常！");
            }

            return response;
        }

        /// <summary>
        /// 积分商城下单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private async Task<CreateShopOrderResponseDto> CreatePointsMallOrderFunctionAsync(CreateShopOrderRequestDto input)
        {
            var response = new CreateShopOrderResponseDto();
            try
            {
                // Looks for the current user's points-exchange deduction records for this order
                // number that have not been cancelled.
                var integralDetails = await _extensionIntegralDetailsService.GetExtensionIntegralDetailsRecordCodeAsync(
                    new GetExtensionIntegralDetailsRecordCodeListRequestDto()
                    {
                        ChargeObject = CurrentUser.Id,
                        SiteCode = input.SiteCode,
                        IntegralDetailsSource = IntegralDetailsSource.PointsExchangeGoods,
                        OrderNo = input.TotalNo,
                        IsCancelReceive = false,
                    }).ConfigureAwait(false);


                // Without such a record no order is created, and the empty response is returned.
                if (integralDetails.ItemCount <=0 || integralDetails.Items.Any() == false)
                {
                    return response;
                }
                // A points-mall order is always placed as a common order delivered by logistics,
                // whatever the request carried.
                input.OrderType = OrderType.Common;
                input.DeliveryType =  DeliveryType.Logistics;

                // Every existing order under the total order must still be in review or awaiting
                // payment. A total order with no orders at all is also rejected.
                var orderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == input.TotalOrderId).ConfigureAwait(false);

                if (orderList.Any() == false ||
                    orderList.Any(x => x.Status != OrderStatus.InReview && x.Status != OrderStatus.AwaitingPayment))
                {
                    return response;
                }
                // Order creation is handed to ImmediateCreateSingleShopOrderAsync with the
                // adjusted input, and its response is returned as is.
                var response2 = await ImmediateCreateSingleShopOrderAsync(input).ConfigureAwait(false);
                return response2;

            }
            catch (Exception e)
            {
                _logger.LogError(e, "创建积分商城-订单异常！");
            }

            return response;
        }


        /// <summary>
        /// 合单支付保存
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork, RemoteService(false)]
        public async Task<ShopOrderResponseDto> CreateTotalOrderPayFunctionAsync(CreateOrderListPayRequestDto input)
        {
            var response = new ShopOrderResponseDto();

            try
            {
                var result = new ShopOrderResponseDto();

                // The site and channel must both exist by code; otherwise an empty response is
                // returned.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);

                if (site == null)
                {
                    return response;
                }

                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);

                if (channel == null)
                {
                    return response;
                }

                // The id, site, channel and creator filters together limit the lookup to the
                // current user's own total order.
                var totalOrders = await _totalOrdersRepository.GetListAsync(x =>
                     x.Id == input.TotalOrderId &&
                     x.SiteCode == input.SiteCode &&
                     x.ChannelCode == input.ChannelCode &&
                     x.CreatorId == CurrentUser.Id
                ).ConfigureAwait(false);


                var totalOrder = totalOrders.FirstOrDefault();

                // When no total order matches, an empty result is still returned, with its fields
                // left at their defaults.
                if (totalOrder != null)
                {
                    result.TotalOrderId = totalOrder.Id;
                    result.TotalPayMoney = totalOrder.TotalPayMoney;
                }

                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "订单列表支付异常！");
            }

            return response;
        }
        /// <summary>
        /// 合单查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork, RemoteService(false)]
        public async Task<GetTotalOrderResponseDto> GetTotalOrderFunctionAsync(GetTotalOrderRequestDto input)
        {
            var response = new GetTotalOrderResponseDto();

            try
            {
                #region 基础校验
                // The site must exist by code before the total order is looked up.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);

                if (site == null)
                {
                    return response;
                }

                // The lookup is scoped to the id, site and current user; the channel is not used
                // here.
                var totalOrders = await _totalOrdersRepository.GetListAsync(x =>
                    x.Id == input.TotalOrderId &&
                    x.SiteCode == input.SiteCode &&
                    x.CreatorId == CurrentUser.Id
                ).ConfigureAwait(false);

                var totalOrderModel = totalOrders.FirstOrDefault();

                if (totalOrderModel == null)
                {
                    return response;
                }
                #endregion

                // Only status, payment and closing fields are copied; the order lines are not
                // included.
                response = new GetTotalOrderResponseDto()
                {
                    DeliveryType = totalOrderModel.DeliveryType,
                    PaymentStatus = totalOrderModel.PaymentStatus,
                    Status = totalOrderModel.Status,
                    TotalNo = totalOrderModel.TotalNo,
                    TotalPayMoney = totalOrderModel.TotalPayMoney,
                    CloseTime = totalOrderModel.CloseTime,
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "查询合单信息异常！");
            }

            return response;
        }

        /// <summary>
        /// 合单功能
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork, RemoteService(false)]
        public async Task<TotalOrderResponseDto> TotalOrderFunctionAsync(TotalOrderRequestDto input)
        {
            // Every early return and every caught exception yield this empty response, with no
            // payment data.
            var response = new TotalOrderResponseDto();

            try
            {
                #region 基础校验
                // The site must exist by code; otherwise no payment is started.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);

                if (site == null)
                {
                    return response;
                }

                var totalOrders = await _totalOrdersRepository.GetListAsync(x =>
                    x.Id == input.TotalOrderId &&
                    x.SiteCode == input.SiteCode &&
                    x.CreatorId == CurrentUser.Id
                ).ConfigureAwait(false);

                var totalOrderModel = totalOrders.FirstOrDefault();

                if (totalOrderModel == null)
                {
                    return response;
                }

                // An in-review total order past its CloseTime, compared with local time, is closed
                // and no payment is started. The result of the status update is not checked.
                if (totalOrderModel.Status == OrderStatus.InReview && totalOrderModel.CloseTime < DateTime.Now)
                {
                    var updateShopOrderStatus = new UpdateShopOrderStatusRequestDto();

                    updateShopOrderStatus.OrderStatus = OrderStatus.Closed;

                    var orderStatusResult = await UpdateTotalOrderStatusFunctionAsync(totalOrderModel.Id, updateShopOrderStatus).ConfigureAwait(false);

                    return response;
                }

                //确认订单是否生成线下商品订单
                var shopOrderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == totalOrderModel.Id).ConfigureAwait(false);

                // Only total orders that already have shop orders can contain LinkedMall items.
                if (shopOrderList.Any())
                {
                    var orderIds = shopOrderList.Select(x => x.Id).ToList();

                    var shopOrderGoodsList = await _orderGoodsRepository.GetListAsync(x => orderIds.Contains(x.OrderId)).ConfigureAwait(false);

                    var skuIds = shopOrderGoodsList.Select(x => x.SKUId).ToList();

                    // SKUs with a non-zero LMSkuId are the ones linked to LinkedMall. They alone
                    // go into the distribution order.
                    var lmGoodsSku = await _goodsSkuRepository.GetListAsync(x => skuIds.Contains(x.Id) && x.LMSkuId != 0).ConfigureAwait(false);

                    if (lmGoodsSku.Any())
                    {
                        // Only the first address found is used as the delivery address for the
                        // whole distribution order.
                        var addressList = await _orderAddressesRepository.GetListAsync(x => orderIds.Contains(x.OrderId)).ConfigureAwait(false);

                        var goodsIds = shopOrderGoodsList.Select(x => x.GoodsId).ToList();

                        // Only goods with a non-zero ItemId are loaded. Their LMItemId is copied
                        // onto the matching SKU entries.
                        var goodsList = await _goodsRepository.GetListAsync(x => goodsIds.Contains(x.Id) && x.ItemId != 0).ConfigureAwait(false);

                        var lmGoodsList = new List<GoodSkuInfoDto>();

                        foreach (var item in lmGoodsSku)
                        {
                            var lmGoods = new GoodSkuInfoDto()
                            {
                                LMSkuId = item.LMSkuId,
                                CostPrice = item.CostPrice
                            };

                            // If the same SKU appears in several order lines, only the first
                            // line's count is sent. If no line matches, SkuCount keeps its default
                            // value.
                            var shopOrderGoods = shopOrderGoodsList.FirstOrDefault(x => x.SKUId == item.Id);

                            if (shopOrderGoods != null)
                            {
                                lmGoods.SkuCount = shopOrderGoods.Count;
                            }

                            var shopGoods = goodsList.FirstOrDefault(x => x.Id == item.GoodsId);

                            if (shopGoods != null)
                            {
                                lmGoods.LMItemId = shopGoods.LMItemId;
                            }

                            // The response from the distribution-order render is not checked, so
                            // the payment step runs whatever it returns.
                            lmGoodsList.Add(lmGoods);
                        }

                        //生成线下分销订单
                        var lmRenderDistributionOrderResponse = await _shopLinkedMallAppService.RenderDistributionOrderAsync(new CreateDistributionOrderRequestDto()
                        {
                            GoodSkuInfo = lmGoodsList,
                            ProvinceName = addressList.FirstOrDefault()?.ProvinceName,
                            CityName = addressList.FirstOrDefault()?.CityName,
                            CountyName = addressList.FirstOrDefault()?.CountyName,
                            UserName = addressList.FirstOrDefault()?.UserName,
                            Mobile = addressList.FirstOrDefault()?.Mobile,
                            Address = addressList.FirstOrDefault()?.Address
                        }).ConfigureAwait(false);
                    }
                }
                #endregion

                // The application client must exist by code, because its config and id decide
                // which WeChat app the payment uses.
                var applicationClient = await _applicationClientsRepository.FindAsync(x => x.Code == input.ClientId).ConfigureAwait(false);

                if (applicationClient == null)
                {
                    return response;
                }

                #region 微信下单
                _logger.LogInformation("-----App：TotalOrderFunctionAsync，开始合单微信下单！");

                // A time suffix is added to the total number. For example, "T100" paid at 14:05:09
                // gives "T100-140509", so repeated payment attempts get different numbers unless
                // they fall in the same second.
                var totalNo = totalOrderModel.TotalNo + "-" + DateTime.Now.ToString("HHmmss");

                // Only the Data of the payment response goes back to the caller.
                var payResponse = await OrderPayFunctionAsync(totalOrderModel.Id, applicationClient, totalNo, totalOrderModel.TotalPayMoney, "商品下单", "商品").ConfigureAwait(false);

                _logger.LogInformation("-----App：TotalOrderFunctionAsync，合单微信下单完成！");
                #endregion

                response = new TotalOrderResponseDto()
                {
                    Data = payResponse.Data
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "合单微信下单异常！");
            }

            return response;
        }


        /// <summary>
        /// 订单微信支付
        /// </summary>
        /// <param name="orderId">订单ID</param>
        /// <param name="applicationClient"></param>
        /// <param name="orderNo">订单编号</param>
        ///  <param name="totalPayMoney">支付总金额</param>
        /// <param name="synopsis">商品摘要</param>
        /// <param name="name">商品名称</param>
        /// <returns></returns>
        private async Task<OrderPayResponseDto> OrderPayFunctionAsync(Guid orderId, ApplicationClients applicationClient, string orderNo, decimal totalPayMoney, string synopsis, string name)
        {

            // This empty response is returned when the payment call gives null or throws.
            var response = new OrderPayResponseDto();

            try
            {

                // The payment order number and amount are passed through unchanged.
                var BaofuPayment = await CreateOrderBaoFuPayFunctionAsync(applicationClient, orderNo, totalPayMoney, synopsis).ConfigureAwait(false);

                _logger.LogInformation($"-----App：OrderPayFunctionAsync，宝付下单完成，totalPayMoney：{totalPayMoney}，返回字符串、Response：{JsonHelper.SerializeObject(BaofuPayment)}");

                // A null payment result returns the empty response, leaving JumpType and Data at
                // their defaults.
                if (BaofuPayment == null)
                {
                    return response;
                }

                response.JumpType = 1;
                // The payment parameters are passed to the client as a string. If
                // ResponseParameter is null, the exception is caught below.
                response.Data = BaofuPayment.ResponseParameter.ToString();


            }
            catch (Exception e)
            {
                _logger.LogError(e, "创建订单微信支付异常！");
            }

            return response;
        }




        /// <summary>
        /// 添加订单后订单宝付下单
        /// </summary>
        /// <param name="applicationClient"></param>
        /// <param name="juHePaymentRequestDto"></param>
        /// <returns></returns>
        private async Task<UnifiedOrderCreateResponseDto> OrderBaoFuPayFunctionAsync(
            ApplicationClients applicationClient,
            UnifiedOrderCreateRequestDto juHePaymentRequestDto)
        {
            // Returned empty whenever no usable OpenId is found, the client config is missing, or
            // the payment call fails.
            var response = new UnifiedOrderCreateResponseDto();

            try
            {
                var userLoginKeyQueryable = await _userLoginsProviderKeysRepository.GetQueryableAsync().ConfigureAwait(false);

                // The current user's login with the earliest SubscribeTime is tried first.
                var userLoginKeyModel = userLoginKeyQueryable
                    .Where(x => x.UserId == CurrentUser.Id)
                    .OrderBy(x => x.SubscribeTime).FirstOrDefault();

                if (userLoginKeyModel == null || userLoginKeyModel.OpenId.IsNullOrEmpty())
                {
                    return response;
                }

                // A WeChat OpenId belongs to one app. If the first login came from another client,
                // the login with the same UnionId under this client is used instead.
                if (userLoginKeyModel.ApplicationClientId != applicationClient.Id)
                {
                    var unionId = userLoginKeyModel.UnionId;

                    userLoginKeyModel = userLoginKeyQueryable.FirstOrDefault(x => x.ApplicationClientId == applicationClient.Id && x.UnionId == unionId);

                    if (userLoginKeyModel == null)
                    {
                        _logger.LogError($"-----App：OrderBaoFuPayFunctionAsync，未查询到用户OpenId，ApplicationClientId：{applicationClient.Id}，UnionId：{unionId}");

                        return response;
                    }
                }
                // The BusinessException thrown here is caught below, so the caller gets the empty
                // response instead of an error.
                if (applicationClient.Config.IsNullOrEmpty())
                    throw new BusinessException(message: $"applicationClient 配置信息不存在");
                var clientConfigDto = JsonHelper.Deserialize<ApplicationClientConfigDto>(applicationClient.Config);

                // The client's platform app id and the user's OpenId are written into the caller's
                // request object itself before it is sent.
                juHePaymentRequestDto.UnifiedOrderCreateDto.PayExtend.SubAppId = clientConfigDto.PlatformAppId;
                juHePaymentRequestDto.UnifiedOrderCreateDto.PayExtend.SubOpenid = userLoginKeyModel.OpenId;

                _logger.LogInformation("juHePaymentRequestDto:{SerializeObject}", JsonHelper.SerializeObject(juHePaymentRequestDto));

                // The unified order call runs synchronously inside this async method.
                var jvHePaymentResponse = JuHePayment.UnifiedOrderCreate(juHePaymentRequestDto);

                // Only a successful call replaces the empty response with the returned result; a
                // failure is logged and returns the empty response.
                if (jvHePaymentResponse.Success)
                {
                    _logger.LogInformation("宝付下单成功：{Data}", JsonHelper.SerializeObject(jvHePaymentResponse));
                    response = jvHePaymentResponse.Result;
                }
                else
                {
                    _logger.LogInformation("宝付下单失败：{Data}", JsonHelper.SerializeObject(jvHePaymentResponse));
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "添加订单后宝付下单异常！");
            }


            return response;
        }

    }
}
