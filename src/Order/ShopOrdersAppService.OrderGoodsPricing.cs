/*
 * Prices the goods of a new order. SKUs covered by a running promotion are grouped by promotion,
 * priced through DoMarketing and merged back to one line per SKU. Every SKU left over is priced at
 * its equity-card or list price after a per-goods purchase-limit check. Promotion lines are built
 * first and remove their SKUs from the caller's goodSkuInfoList, so the later non-promotion pass
 * sees only the SKUs no promotion priced. Failures do not throw: they return an empty list, and
 * purchase-limit breaches are also appended to the caller's shopOrderGoodsLimit.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RedLockNet;
using Volo.Abp.Application.Services;
using QuaviNia.BaoFu.Payment;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Site.User;

namespace QuaviNia.XTime.Shop.Order
{
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {

        /// <summary>
        /// goodSkuInfoList is changed in place: each SKU priced by a promotion is removed from it.
        /// shopOrderGoodsLimit is an output list that receives one entry per goods whose purchase
        /// limit is exceeded. An empty return means the order was refused or failed, but an order
        /// with no goods also returns an empty list.
        /// </summary>
        private async Task<List<NewShopOrderGoodsDto>> ShopOrderGoods(List<GoodSkuInfoDto> goodSkuInfoList, List<GoodSkuInfoDto> extraBuyGoodsSkuInfoList, OrderSource orderSource, List<ShopOrderGoodsLimitDto> shopOrderGoodsLimit)
        {
            // Stays empty until the last step of the try block. Every early return and the catch
            // path therefore hand back an empty list rather than a partly built one.
            List<NewShopOrderGoodsDto> response = new List<NewShopOrderGoodsDto>();
            try
            {
                _logger.LogInformation($"-----App：OrderGoods，订单商品处理开始，UserId：{CurrentUser.Id}！");
                // Collects promotion lines first and then plain lines. It is copied into response
                // only after every check has passed.
                List<NewShopOrderGoodsDto> result = new List<NewShopOrderGoodsDto>();
                #region 营销活动

                // 正在进行中的活动
                var marketingList = await _marketingRepository.GetListAsync(x => x.Status == ShopMarketingStatus.Open && DateTime.Now >= x.StartTime && DateTime.Now <= x.EndTime);
                // Only promotions that are Open and whose StartTime..EndTime window contains the
                // local server time are loaded. With none, the whole order falls through to plain
                // pricing.
                if (marketingList.Any())
                {
                    _logger.LogInformation($"-----App：OrderGoods，营销活动商品处理开始，UserId：{CurrentUser.Id}！");
                    // 正在活动中的商品
                    List<Guid> goodSkuIds = goodSkuInfoList.Select(x => x.SkuId).ToList();
                    List<Guid> marketingIds = marketingList.Select(x => x.Id).ToList();
                    // Loads the goods rows of every running promotion once. The two filters below
                    // then split them in memory into ordinary buy rows for SKUs in the order and
                    // add-on rows for SKUs in the extra-buy list.
                    var marketingGoodsAll = await _marketingGoodsRepository.GetListAsync(x => marketingIds.Contains(x.MarketingId));
                    var marketingGoodsList = marketingGoodsAll.Where(x => goodSkuIds.Contains(x.SkuId) && x.GoodType == ShopMarketingGoodType.Buy);
                    // 加价购商品
                    List<Guid> extraBuyGoodSkuIds = extraBuyGoodsSkuInfoList.Select(x => x.SkuId).ToList();
                    // 加价购商品
                    var extraBuyMarketingGoodsList = marketingGoodsAll.Where(x => extraBuyGoodSkuIds.Contains(x.SkuId) && x.Type == ShopMarketingType.ExtraBuy && x.GoodType == ShopMarketingGoodType.ExtraBuy);
                    // 当前订单处理过的商品记录
                    List<(Guid, Guid)> marketingGoodsSku = new List<(Guid, Guid)>();
                    // Builds (SkuId, MarketingId) pairs, so each order SKU is assigned to at most
                    // one promotion. The order of marketingList decides which promotion is seen
                    // first.
                    foreach (var marketing in marketingList)
                    {
                        // An All-type promotion claims every SKU in the order, whether or not it
                        // has its own goods rows.
                        if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.All)
                        {
                            foreach (var goodSkuInfo in goodSkuInfoList)
                            {
                                // The SKU was already claimed by an earlier promotion. The method
                                // then gives up on the whole order and returns the empty list,
                                // instead of choosing between the two promotions.
                                if (marketingGoodsSku.Where(x => x.Item1 == goodSkuInfo.SkuId).Count() > 0)
                                {
                                    return response;
                                }
                                marketingGoodsSku.Add((goodSkuInfo.SkuId, marketing.Id));
                            }
                        }
                        else
                        {
                            // Other join types claim only SKUs that have a Buy-type goods row
                            // under this promotion.
                            List<MarketingActivityGoods> marketingGoods = marketingGoodsList.Where(x => x.MarketingId == marketing.Id).ToList();
                            if (marketingGoods.Count > 0)
                            {
                                foreach (var marketingGood in marketingGoods)
                                {
                                    // Both SkuId and GoodsId must match. A row whose SKU is in the
                                    // order under a different goods id is ignored.
                                    GoodSkuInfoDto goodSkuInfo = goodSkuInfoList.Where(x => x.SkuId == marketingGood.SkuId && x.GoodsId == marketingGood.GoodsId).FirstOrDefault();
                                    if (goodSkuInfo != null)
                                    {
                                        // This is the same one-promotion-per-SKU rule as in the
                                        // All branch, with the same early empty return.
                                        if (marketingGoodsSku.Where(x => x.Item1 == goodSkuInfo.SkuId).Count() > 0)
                                        {
                                            return response;
                                        }
                                        marketingGoodsSku.Add((goodSkuInfo.SkuId, marketing.Id));
                                    }
                                }
                            }
                        }
                    }

                    _logger.LogInformation($"-----App：OrderGoods，营销活动商品处理完成，UserId：{CurrentUser.Id}！");

                    // With no SKU claimed, the promotion steps are skipped, and goodSkuInfoList
                    // still holds every SKU for plain pricing.
                    if (marketingGoodsSku.Count > 0)
                    {
                        _logger.LogInformation($"-----App：OrderGoods，营销活动商品价格计算开始，UserId：{CurrentUser.Id}！");
                        List<NewShopOrderGoodsDto> NewOrderGoods = new List<NewShopOrderGoodsDto>();
                        // Each promotion is priced once, over all the SKUs it claimed.
                        List<Guid> orderGoodsMarketingIds = marketingGoodsSku.Select(x => x.Item2).Distinct().ToList();
                        foreach (var orderGoodsMarketingId in orderGoodsMarketingIds)
                        {
                            // This always finds a promotion, because the ids in marketingGoodsSku
                            // come from marketingList.
                            var MarketingInfo = marketingList.Where(x => x.Id == orderGoodsMarketingId).FirstOrDefault();
                            List<Guid> orderGoodsSkuIds = marketingGoodsSku.Where(x => x.Item2 == orderGoodsMarketingId).Select(x => x.Item1).ToList();
                            if (orderGoodsSkuIds.Count > 0)
                            {
                                List<GoodSkuInfoDto> orderGoodsSkuList = goodSkuInfoList.Where(x => orderGoodsSkuIds.Contains(x.SkuId)).ToList();
                                if (orderGoodsSkuList.Count > 0)
                                {
                                    // This DTO carries the promotion into DoMarketing. Its
                                    // OldShopOrderGoodsMarketing list is the input and its
                                    // NewShopOrderGoodsDto list is the output.
                                    ShopOrderGoodsMarketingDto ShopOrderGoodsMarketings = ObjectMapper.Map<Marketing.Marketing, ShopOrderGoodsMarketingDto>(MarketingInfo);
                                    // For an add-on promotion, the add-on SKUs from
                                    // extraBuyGoodsSkuInfoList that belong to this promotion are
                                    // attached. DoMarketing can then price them alongside the buy
                                    // lines.
                                    if (ShopOrderGoodsMarketings.Type == ShopMarketingType.ExtraBuy)
                                    {
                                        var extraBuyMarketingGoods = extraBuyMarketingGoodsList.Where(x => x.MarketingId == orderGoodsMarketingId);
                                        if (extraBuyMarketingGoods.Any())
                                        {
                                            List<Guid> extraBuyMarketingSkuId = extraBuyMarketingGoods.Select(x => x.SkuId).ToList();
                                            ShopOrderGoodsMarketings.ExtraBuyGoodSku = extraBuyGoodsSkuInfoList.Where(x => extraBuyMarketingSkuId.Contains(x.SkuId)).ToList();
                                        }
                                    }
                                    // Builds one input line per claimed SKU with its undiscounted
                                    // total.
                                    foreach (var orderGoodsSku in orderGoodsSkuList)
                                    {
                                        string EquityCard = string.Empty;
                                        decimal EquityCardPrice = 0;
                                        decimal ActualPrice = 0;
                                        // An equity-card price replaces the list price. For
                                        // example, list price 19.90 × 3 gives ActualPrice 59.70,
                                        // but a card price of 15.00 gives 45.00. The card is
                                        // stored as its JSON form.
                                        if (orderGoodsSku.EquityCardPrice != null)
                                        {
                                            EquityCardPrice = orderGoodsSku.EquityCardPrice.Price;
                                            EquityCard = Newtonsoft.Json.JsonConvert.SerializeObject(orderGoodsSku.EquityCardPrice);
                                            ActualPrice = orderGoodsSku.EquityCardPrice.Price * orderGoodsSku.SkuCount;
                                        }
                                        else
                                        {
                                            ActualPrice = orderGoodsSku.Price * orderGoodsSku.SkuCount;
                                        }

                                        // UseCoupon comes from the promotion, not from the SKU.
                                        OldShopOrderGoodsMarketing OldShopOrderGoodsMarketing = new OldShopOrderGoodsMarketing
                                        {
                                            GoodsId = orderGoodsSku.GoodsId,
                                            SkuCount = orderGoodsSku.SkuCount,
                                            SkuId = orderGoodsSku.SkuId,
                                            Price = orderGoodsSku.Price,
                                            EquityCard = EquityCard,
                                            EquityCardPrice = EquityCardPrice,
                                            ActualPrice = ActualPrice,
                                            UseCoupon = MarketingInfo.UseCoupon
                                        };
                                        // The promotion-specific price, stock and discount are
                                        // copied only when a Buy-type goods row exists. For an
                                        // All-type promotion without rows, these fields keep their
                                        // defaults.
                                        var MarketingGoodPrice = marketingGoodsList.Where(x => x.MarketingId == MarketingInfo.Id && x.GoodsId == orderGoodsSku.GoodsId && x.SkuId == orderGoodsSku.SkuId).FirstOrDefault();
                                        if (MarketingGoodPrice != null)
                                        {
                                            OldShopOrderGoodsMarketing.MarketingPrice = MarketingGoodPrice.PresentPrice;
                                            OldShopOrderGoodsMarketing.MarketingStock = MarketingGoodPrice.Stock;
                                            OldShopOrderGoodsMarketing.MarketingDiscount = MarketingGoodPrice.Discount;
                                            OldShopOrderGoodsMarketing.MarketingDiscountType = MarketingGoodPrice.DiscountType;
                                        }
                                        ShopOrderGoodsMarketings.OldShopOrderGoodsMarketing.Add(OldShopOrderGoodsMarketing);
                                    }
                                    // Only the exact string "ok" counts as success. Any other
                                    // result ends the method with the empty list.
                                    string MarketingResult = await DoMarketing(ShopOrderGoodsMarketings);
                                    // A promotion that refuses its lines refuses the order.
                                    if (MarketingResult != "ok")
                                    {
                                        return response;
                                    }
                                    // A promotion's output may hold several lines for the same
                                    // SKU, for example an add-on SKU or a split between normal and
                                    // promotional quantity. The merge below folds these together.
                                    NewOrderGoods.AddRange(ShopOrderGoodsMarketings.NewShopOrderGoodsDto);
                                }
                            }
                        }
                        _logger.LogInformation($"-----App：OrderGoods，营销活动商品价格计算完成，UserId：{CurrentUser.Id}！");

                        // Merges every output line of the same SKU, across all promotions, into a
                        // single order line.
                        if (NewOrderGoods.Count > 0)
                        {
                            _logger.LogInformation($"-----App：OrderGoods，营销活动商品开始合并，UserId：{CurrentUser.Id}！");
                            List<Guid> MergeOrderGoodsSkuIds = NewOrderGoods.Select(x => x.SkuId).Distinct().ToList();

                            if (MergeOrderGoodsSkuIds.Count > 0)
                            {
                                foreach (var MergeOrderGoodsSkuId in MergeOrderGoodsSkuIds)
                                {
                                    List<NewShopOrderGoodsDto> MergeOrderGoods = NewOrderGoods.Where(x => x.SkuId == MergeOrderGoodsSkuId).ToList();
                                    if (MergeOrderGoods.Count > 0)
                                    {
                                        // The summed ActualPrice is floored at 0.01 and then
                                        // rounded to two places with decimal's default to-even
                                        // rounding. A sum of 0.004 becomes 0.01, and 12.345
                                        // becomes 12.34. Quantities and discount amounts are
                                        // summed, and the shortest CloseTimeMinutes wins. Lines
                                        // with MarketingId Guid.Empty count toward
                                        // NormalCount/NormalAmount, and the rest toward
                                        // MarketingCount/MarketingAmount.
                                        NewShopOrderGoodsDto NewMergeOrderGoods = new NewShopOrderGoodsDto
                                        {
                                            ActualPrice = Math.Round(MergeOrderGoods.Sum(x => x.ActualPrice) < 0.01M ? 0.01M : MergeOrderGoods.Sum(x => x.ActualPrice), 2),
                                            SkuCount = MergeOrderGoods.Sum(x => x.SkuCount),
                                            TimeLimitAmount = MergeOrderGoods.Sum(x => x.TimeLimitAmount),
                                            GroupBuyDiscountAmount = MergeOrderGoods.Sum(x => x.GroupBuyDiscountAmount),
                                            PackageDiscountAmount = MergeOrderGoods.Sum(x => x.PackageDiscountAmount),
                                            ExtraBuyAmount = MergeOrderGoods.Sum(x => x.ExtraBuyAmount),
                                            NthDiscountAmount = MergeOrderGoods.Sum(x => x.NthDiscountAmount),
                                            FullMuchDiscountAmount = MergeOrderGoods.Sum(x => x.FullMuchDiscountAmount),
                                            SecKillAmount = MergeOrderGoods.Sum(x => x.SecKillAmount),
                                            CloseTimeMinutes = MergeOrderGoods.Min(x => x.CloseTimeMinutes),
                                            NormalCount = MergeOrderGoods.Where(x => x.MarketingId == Guid.Empty).Sum(x => x.SkuCount),
                                            NormalAmount = MergeOrderGoods.Where(x => x.MarketingId == Guid.Empty).Sum(x => x.ActualPrice),
                                            MarketingCount = MergeOrderGoods.Where(x => x.MarketingId != Guid.Empty).Sum(x => x.SkuCount),
                                            MarketingAmount = MergeOrderGoods.Where(x => x.MarketingId != Guid.Empty).Sum(x => x.ActualPrice)
                                        };
                                        // For the single-valued fields below, the first line in
                                        // NewOrderGoods order that has a set value wins. Lines
                                        // left at zero, empty or Normal do not override it.
                                        List<NewShopOrderGoodsDto> EquityCardPriceList = MergeOrderGoods.Where(x => x.EquityCardPrice > 0.00M).ToList();
                                        if (EquityCardPriceList.Count > 0)
                                        {
                                            NewMergeOrderGoods.EquityCardPrice = EquityCardPriceList[0].EquityCardPrice;
                                        }
                                        List<NewShopOrderGoodsDto> EquityCardList = MergeOrderGoods.Where(x => x.EquityCard != string.Empty).ToList();
                                        if (EquityCardList.Count > 0)
                                        {
                                            NewMergeOrderGoods.EquityCard = EquityCardList[0].EquityCard;
                                        }
                                        List<NewShopOrderGoodsDto> MarketingList = MergeOrderGoods.Where(x => x.MarketingId != Guid.Empty).ToList();
                                        if (MarketingList.Count > 0)
                                        {
                                            NewMergeOrderGoods.MarketingId = MarketingList[0].MarketingId;
                                        }
                                        List<NewShopOrderGoodsDto> MarketingTypeList = MergeOrderGoods.Where(x => x.MarketingType != null).ToList();
                                        if (MarketingTypeList.Count > 0)
                                        {
                                            NewMergeOrderGoods.MarketingType = MarketingTypeList[0].MarketingType;
                                        }
                                        List<NewShopOrderGoodsDto> ConfigList = MergeOrderGoods.Where(x => x.Config != string.Empty).ToList();
                                        if (ConfigList.Count > 0)
                                        {
                                            NewMergeOrderGoods.Config = ConfigList[0].Config;
                                        }
                                        // If any merged line forbids coupons, the merged line
                                        // forbids them. Otherwise UseCoupon keeps the DTO's
                                        // default.
                                        List<NewShopOrderGoodsDto> UseCouponList = MergeOrderGoods.Where(x => x.UseCoupon == false).ToList();
                                        if (UseCouponList.Count > 0)
                                        {
                                            NewMergeOrderGoods.UseCoupon = UseCouponList[0].UseCoupon;
                                        }
                                        // A non-Normal goods type on any line marks the whole
                                        // merged line with the first such type.
                                        List<NewShopOrderGoodsDto> OrderGoodsTypeList = MergeOrderGoods.Where(x => x.OrderGoodsType != OrderGoodsTypeEnum.Normal).ToList();
                                        if (OrderGoodsTypeList.Count > 0)
                                        {
                                            NewMergeOrderGoods.OrderGoodsType = OrderGoodsTypeList[0].OrderGoodsType;
                                        }
                                        // Goods and SKU details come from the order's own SKU
                                        // entry when there is one, and otherwise from the add-on
                                        // list.
                                        GoodSkuInfoDto goodSkuInfo = goodSkuInfoList.Where(x => x.SkuId == MergeOrderGoodsSkuId).FirstOrDefault();
                                        if (goodSkuInfo != null)
                                        {
                                            NewMergeOrderGoods.GoodsId = goodSkuInfo.GoodsId;
                                            NewMergeOrderGoods.GoodsCode = goodSkuInfo.GoodsCode;
                                            NewMergeOrderGoods.GoodsName = goodSkuInfo.GoodsName;
                                            NewMergeOrderGoods.Type = goodSkuInfo.Type;
                                            NewMergeOrderGoods.IsGift = goodSkuInfo.IsGift;
                                            NewMergeOrderGoods.SupplierId = goodSkuInfo.SupplierId;
                                            NewMergeOrderGoods.ReduceStockType = goodSkuInfo.ReduceStockType;
                                            NewMergeOrderGoods.SkuId = goodSkuInfo.SkuId;
                                            NewMergeOrderGoods.SkuCode = goodSkuInfo.SkuCode;
                                            NewMergeOrderGoods.Title = goodSkuInfo.Title;
                                            NewMergeOrderGoods.SkuName = goodSkuInfo.SkuName;
                                            NewMergeOrderGoods.SkuThumb = goodSkuInfo.SkuThumb;
                                            NewMergeOrderGoods.CostPrice = goodSkuInfo.CostPrice;
                                            NewMergeOrderGoods.Price = goodSkuInfo.Price;
                                            NewMergeOrderGoods.Specifications = goodSkuInfo.Specifications;
                                            // Removing the entry is what keeps this SKU out of the
                                            // plain pricing pass below. Only the first matching
                                            // entry is removed, and the removal changes the
                                            // caller's list.
                                            goodSkuInfoList.Remove(goodSkuInfo);
                                        }
                                        else
                                        {
                                            // This is reached for SKUs that exist only as add-ons.
                                            // If the SKU is in neither list, the merged line is
                                            // still added without goods details.
                                            if (extraBuyGoodsSkuInfoList.Any())
                                            {
                                                GoodSkuInfoDto ExtraBuyGoodInfo = extraBuyGoodsSkuInfoList.Where(x => x.SkuId == MergeOrderGoodsSkuId).FirstOrDefault();
                                                if (ExtraBuyGoodInfo != null)
                                                {
                                                    NewMergeOrderGoods.GoodsId = ExtraBuyGoodInfo.GoodsId;
                                                    NewMergeOrderGoods.GoodsCode = ExtraBuyGoodInfo.GoodsCode;
                                                    NewMergeOrderGoods.GoodsName = ExtraBuyGoodInfo.GoodsName;
                                                    NewMergeOrderGoods.Type = ExtraBuyGoodInfo.Type;
                                                    NewMergeOrderGoods.IsGift = ExtraBuyGoodInfo.IsGift;
                                                    NewMergeOrderGoods.SupplierId = ExtraBuyGoodInfo.SupplierId;
                                                    NewMergeOrderGoods.ReduceStockType = ExtraBuyGoodInfo.ReduceStockType;
                                                    NewMergeOrderGoods.SkuId = ExtraBuyGoodInfo.SkuId;
                                                    NewMergeOrderGoods.SkuCode = ExtraBuyGoodInfo.SkuCode;
                                                    NewMergeOrderGoods.Title = ExtraBuyGoodInfo.Title;
                                                    NewMergeOrderGoods.SkuName = ExtraBuyGoodInfo.SkuName;
                                                    NewMergeOrderGoods.SkuThumb = ExtraBuyGoodInfo.SkuThumb;
                                                    NewMergeOrderGoods.CostPrice = ExtraBuyGoodInfo.CostPrice;
                                                    NewMergeOrderGoods.Price = ExtraBuyGoodInfo.Price;
                                                    NewMergeOrderGoods.Specifications = ExtraBuyGoodInfo.Specifications;
                                                }
                                            }
                                        }
                                        result.Add(NewMergeOrderGoods);
                                    }
                                }
                            }
                            _logger.LogInformation($"-----App：OrderGoods，营销活动商品合并完成，UserId：{CurrentUser.Id}！");
                        }
                    }
                }
                #endregion
                #region 共有部分
                // Prices whatever no promotion claimed, including every SKU when no promotion is
                // running.
                if (goodSkuInfoList.Count > 0)
                {
                    _logger.LogInformation($"-----App：OrderGoods，非营销活动商品价格计算开始，UserId：{CurrentUser.Id}！");
                    // 非营销活动订单商品
                    List<Guid> goodsIds = goodSkuInfoList.Select(x => x.GoodsId).Distinct().ToList();
                    if (goodsIds.Count > 0)
                    {
                        // Loads the user's earlier order lines for these goods that bought at
                        // normal price and are not Unpaid. These are the history the purchase
                        // limit is checked against.
                        var shopOrderGoodsList = await _orderGoodsRepository.GetListAsync(x => x.UserId == CurrentUser.Id && goodsIds.Contains(x.GoodsId) && x.NormalCount > 0 && x.OrderStatus != OrderStatusEnum.Unpaid);
                        foreach (var goodsId in goodsIds)
                        {
                            List<GoodSkuInfoDto> goodSkuList = goodSkuInfoList.Where(x => x.GoodsId == goodsId).ToList();
                            if (goodSkuList.Count > 0)
                            {
                                // The limit is taken from the first SKU of the goods, and the
                                // quantity is summed over all of its SKUs. The limit therefore
                                // applies per goods, not per SKU.
                                LimitPurchaseDto LimitPurchase = goodSkuList[0].LimitPurchase;
                                int buyCount = goodSkuList.Sum(x => x.SkuCount);
                                if (buyCount > 0)
                                {
                                    List<OrderGoods> shopOrderGoods = shopOrderGoodsList.Where(x => x.GoodsId == goodsId)
                                                         .ToList();
                                    // Item1 false means the limit is exceeded. Item2 is the count
                                    // reported back in the limit entry.
                                    var checkGoodsLimit = CheckGoodsLimit(LimitPurchase, shopOrderGoods, buyCount);
                                    if (checkGoodsLimit.Item1 == false)
                                    {
                                        shopOrderGoodsLimit.Add(new ShopOrderGoodsLimitDto
                                        {
                                            GoodsId = goodsId,
                                            Count = checkGoodsLimit.Item2,
                                            LimitPurchase = LimitPurchase,
                                            SkuIds = goodSkuList.Select(x => x.SkuId).Distinct().ToList()
                                        });
                                    }
                                }
                            }
                        }
                        // Every goods is checked before this test, so the caller receives all
                        // breaches together. The test covers the whole list, so entries the caller
                        // had already put in also stop the order.
                        if (shopOrderGoodsLimit.Any())
                        {
                            return response;
                        }
                    }
                    // Any SKU ordered below its MinBuy quantity refuses the whole order with the
                    // empty list. SKUs earlier in the loop may already have been added to result,
                    // but that list is then discarded.
                    foreach (var goodSkuInfo in goodSkuInfoList)
                    {
                        if (goodSkuInfo.MinBuy > goodSkuInfo.SkuCount)
                        {
                            return response;
                        }
                        // 没有营销活动商品处理信息
                        NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                        // Copies the matching SKU fields onto the order line first. The price and
                        // count fields are then set explicitly below.
                        JsonHelper.CopyProperties(goodSkuInfo, NewShopOrderGoods);
                        if (goodSkuInfo.EquityCardPrice != null)
                        {
                            NewShopOrderGoods.EquityCardPrice = goodSkuInfo.EquityCardPrice.Price;
                            NewShopOrderGoods.EquityCard = Newtonsoft.Json.JsonConvert.SerializeObject(goodSkuInfo.EquityCardPrice);
                            NewShopOrderGoods.ActualPrice = goodSkuInfo.EquityCardPrice.Price * goodSkuInfo.SkuCount;
                            NewShopOrderGoods.NormalAmount = goodSkuInfo.EquityCardPrice.Price * goodSkuInfo.SkuCount;
                        }
                        else
                        {
                            NewShopOrderGoods.ActualPrice = goodSkuInfo.Price * goodSkuInfo.SkuCount;
                            NewShopOrderGoods.NormalAmount = goodSkuInfo.Price * goodSkuInfo.SkuCount;
                        }
                        // Plain lines are wholly normal-price: NormalCount equals the quantity and
                        // NormalAmount equals ActualPrice. The promotion counters stay at their
                        // defaults.
                        NewShopOrderGoods.NormalCount = goodSkuInfo.SkuCount;
                        result.Add(NewShopOrderGoods);
                    }
                    _logger.LogInformation($"-----App：OrderGoods，非营销活动商品价格计算完成，UserId：{CurrentUser.Id}！");
                }
                #endregion
                // The only place a non-empty list becomes the result, reached after every refusal
                // check has passed.
                response = result;
            }
            catch (Exception e)
            {
                // An exception is logged and swallowed, so the caller gets the empty list. By then
                // goodSkuInfoList and shopOrderGoodsLimit may already have been changed.
                _logger.LogError(e, "商品价格计算异常！");
            }
            return response;
        }
    }
}
