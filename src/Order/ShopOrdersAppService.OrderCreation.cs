/*
 * Creates orders by dispatching on order source and checks the SKUs of an order before it is
 * priced. CreateOrderFunctionAsync requires the site and channel codes to resolve, then sends the
 * request to the Shop, PointMall or ProbabilityGame creator once that source's own payload is
 * present. CheckShopGoodsFunctionAsync loads the requested SKUs, their goods and the goods config
 * in three batch queries. It then walks the request list, building one GoodSkuInfoDto per SKU with
 * the cheapest equity card price the current user holds and any purchase limit. Every failed check
 * returns an empty list instead of throwing, so an empty result means the order is rejected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Newtonsoft.Json;
using AlibabaCloud.SDK.Linkedmall20220531;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.BaoFu.Payment;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.ComponentModel;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.LinkedMall.Dto;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Shop.Supplier;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Order
{
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {
        /// <summary>
        /// 下单
        /// <param name="input">请求参数</param>
        /// </summary>
        [OrderSign]
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<CreateShopOrderResponseDto> CreateOrderFunctionAsync(CreateShopOrderRequestDto input)
        {
            // 返回数据初始化
            var response = new CreateShopOrderResponseDto();
            // The whole request is serialized into the log together with the current user id, so
            // each order attempt can be traced.
            _logger.LogInformation($"-----App：CreateOrderFunctionAsync，创建订单，UserId：{base.CurrentUser.Id}，Request：{JsonConvert.SerializeObject(input)}");

            // Both site and channel must exist before any order branch runs, and a missing one
            // throws DataNotExistsErrorException naming which lookup failed.
            var site =
                await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(continueOnCapturedContext: false);
            if (site == null)
            {
                throw new DataNotExistsErrorException("site");
            }

            var channel =
                await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
            if (channel == null)
            {
                throw new DataNotExistsErrorException("channel");
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // An OrderSource outside the three handled cases matches no branch and returns the
            // empty CreateShopOrderResponseDto created at the start.
            switch (input.OrderSource)
            {
                // 电商订单
                case OrderSource.Shop:
                    // Each branch first checks its own sub-payload, so a Shop order with a null
                    // ShopOrder throws ParameterValueErrorException before the creator is called.
                    if (input.ShopOrder == null)
                    {
                        throw new ParameterValueErrorException("ShopOrder");
                    }

                    response = await CreateShopOrderFunctionAsync(input).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                // 积分商城订单
                case OrderSource.PointMall:
                    if (input.PointMallOrder == null)
                    {
                        throw new ParameterValueErrorException("PointMallOrder");
                    }

                    response = await CreatePointsMallOrderFunctionAsync(input).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                // 0元抽中奖品订单
                case OrderSource.ProbabilityGame:
                    if (input.GamePrizeOrder == null)
                    {
                        throw new ParameterValueErrorException("GamePrizeOrder");
                    }
                    response = await CreateProbabilityGameOrderFunctionAsync(input).ConfigureAwait(continueOnCapturedContext: false);
                    break;
            }

            sw.Stop();

            return response;
        }

        /// <summary>
        /// 下单-校验商品sku
        /// </summary>
        /// <param name="SkuList">sku列表</param>
        /// <param name="orderSource">订单类型</param>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<List<GoodSkuInfoDto>> CheckShopGoodsFunctionAsync(List<ShopOrderGoodsSkuDto> SkuList, OrderSource orderSource)
        {
            List<GoodSkuInfoDto> response = new List<GoodSkuInfoDto>();
            try
            {
                _logger.LogInformation($"-----App：CheckShopGoodsFunctionAsync，下单校验商品开始，SkuList：{JsonConvert.SerializeObject(SkuList)}，OrderSource：{orderSource}！");


                // An empty list returns an empty result. A null list makes Any throw, and the
                // catch below turns that into an empty result as well.
                if (!SkuList.Any())
                {
                    return response;
                }

                // Any SkuId that appears twice rejects the whole order rather than merging the
                // counts. For example, two lines for the same SKU with counts 1 and 2 return an
                // empty list.
                if (SkuList.Select(x => x.SkuId).GroupBy(x => x).Where(x => x.Count() > 1).Count() > 0)
                {
                    return response;
                }

                List<Guid> equityCardList = new List<Guid>();
                // A card counts only while it is currently valid, with both bounds inclusive:
                // start <= now <= end. Card ids are de-duplicated because one user may hold
                // several records of the same card.
                var equityCards = await _equityCardRecordsRepository.GetListAsync(x => x.UserId == CurrentUser.Id && x.ValidityStartTime <= DateTime.Now && x.ValidityEndTime >= DateTime.Now).ConfigureAwait(false);
                if (equityCards.Count > 0)
                    equityCardList.AddRange(equityCards.Select(x => x.EquityCardId).Distinct().ToList());

                List<GoodSkuInfoDto> shopGoodsList = new List<GoodSkuInfoDto>();
                List<Guid> SkuIds = SkuList.Select(x => x.SkuId).ToList();

                // Only SKUs with Status Up and goods InSelling are loaded. An off-shelf SKU or
                // goods item is therefore absent and fails the null checks in the loop.
                var shopGoodSkuList = await _goodsSkuRepository.GetListAsync(x => SkuIds.Contains(x.Id) && x.Status == GoodStatus.Up).ConfigureAwait(false);
                List<Guid> goodsIds = shopGoodSkuList.Select(x => x.GoodsId).ToList();
                var goodsList = await _goodsRepository.GetListAsync(x => goodsIds.Contains(x.Id) && x.Status == GoodsStateEnum.InSelling).ConfigureAwait(false);
                // Goods config rows are not filtered by status and are matched to SKUs by GoodsId
                // below.
                var goodsInfoList = await _goodsInfoRepository.GetListAsync(x => goodsIds.Contains(x.GoodsId)).ConfigureAwait(false);

                foreach (var skuInfo in SkuList)
                {
                    var shopGoodSku = shopGoodSkuList.Where(x => x.Id == skuInfo.SkuId).FirstOrDefault();
                    if (shopGoodSku == null)
                    {
                        return response;
                    }

                    // Requested count is compared with stock directly. A request of 5 against
                    // stock 3 rejects, while a request equal to stock passes.
                    if (skuInfo.SkuGoodsCount > shopGoodSku.Stock)
                    {
                        return response;
                    }
                    var shopGoods = goodsList.Where(x => x.Id == shopGoodSku.GoodsId).FirstOrDefault();
                    if (shopGoods == null)
                    {
                        return response;
                    }

                    // An appointed opening time is enforced only for Shop and PointMall orders, so
                    // ProbabilityGame orders are not held back by it.
                    if (shopGoods.OpeningTimeType == GoodsOpeningTimeType.Appoint)
                    {
                        if (orderSource == OrderSource.Shop || orderSource == OrderSource.PointMall)
                        {
                            if (shopGoods.OpeningTime > DateTime.Now)
                            {
                                return response;
                            }
                        }
                    }

                    EquityCardPriceDto equityCardPrice = null;
                    // The price stored on the SKU is a JSON list of card prices, and only entries
                    // whose Id is a card the user holds are considered. The lowest price wins, and
                    // the strict comparison keeps the earlier entry on a tie. For example, held
                    // cards priced 80 and 75 yield 75.
                    if (equityCardList.Count > 0 && !String.IsNullOrEmpty(shopGoodSku.EquityCardPrice))
                    {
                        var equityCardPriceList = JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(shopGoodSku.EquityCardPrice);
                        if (equityCardPriceList.Count > 0)
                        {
                            foreach (var item in equityCardPriceList)
                            {
                                if (equityCardList.Contains(item.Id))
                                {
                                    if (equityCardPrice == null)
                                    {
                                        equityCardPrice = item;
                                    }
                                    else
                                    {
                                        if (equityCardPrice.Price > item.Price)
                                        {
                                            equityCardPrice = item;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A SKU without its own thumbnail falls back to the first comma-separated
                    // entry of the goods thumbnail. Split always yields at least one element, so
                    // an empty goods thumbnail gives an empty string.
                    var thumb = shopGoodSku.Thumb;
                    if (String.IsNullOrEmpty(thumb))
                    {
                        var thumbs = shopGoods.Thumb.Split(",").ToList();
                        if (thumbs.Count > 0)
                        {
                            thumb = thumbs[0];
                        }
                    }

                    LimitPurchaseDto LimitPurchase = null;
                    //商品配置
                    var goodsInfo = goodsInfoList.Where(x => x.GoodsId == shopGoodSku.GoodsId).FirstOrDefault();
                    if (goodsInfo != null)
                    {
                        // The purchase limit comes from the goods config JSON. A missing config
                        // row or a null deserialization leaves it null.
                        GoodsInfoConfigDto? goodsInfoConfigDto = JsonHelper.Deserialize<GoodsInfoConfigDto>(goodsInfo.Config);
                        if (goodsInfoConfigDto != null)
                        {
                            LimitPurchase = goodsInfoConfigDto.LimitsPurchases;
                        }
                    }

                    // Quantity comes from the request, while prices, codes and LinkedMall ids come
                    // from the stored goods and SKU records.
                    var goodSku = new GoodSkuInfoDto
                    {
                        GoodsId = shopGoods.Id,
                        GoodsCode = shopGoods.Code,
                        GoodsName = shopGoods.Name,
                        MinBuy = shopGoods.MinBuy,
                        Type = shopGoods.Type,
                        IsGift = shopGoods.IsGift,
                        SupplierId = shopGoods.SupplierId,
                        ReduceStockType = shopGoods.ReduceStockType,
                        SkuId = shopGoodSku.Id,
                        SkuCode = shopGoodSku.Code,
                        SkuName = shopGoodSku.Name,
                        SkuThumb = thumb,
                        CostPrice = shopGoodSku.CostPrice,
                        Price = shopGoodSku.Price,
                        SkuCount = skuInfo.SkuGoodsCount,
                        EquityCardPrice = equityCardPrice,
                        Specifications = shopGoodSku.Specifications,
                        Title = shopGoodSku.Title,
                        LimitPurchase = LimitPurchase,
                        ItemId = shopGoods.ItemId,
                        LMItemId = shopGoods.LMItemId,
                        LMSkuId = shopGoodSku.LMSkuId
                    };
                    shopGoodsList.Add(goodSku);
                    equityCardPrice = null;
                    LimitPurchase = null;
                }

                // This is reached only when every requested SKU passes. The result is
                // all-or-nothing and keeps the request order.
                response = shopGoodsList;
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, and the caller receives the still-empty
                // list, which it cannot tell apart from a failed check.
                _logger.LogError(e, "电商订单校验商品异常！");
            }
            return response;
        }
    }
}
