/*
 * Creates a marketing activity with its goods rows, but only after checking that it does not clash
 * with activities that are already running. CreateAsync first loads every enabled activity whose
 * end time is still ahead, along with the goods of those activities. It then runs checks for the
 * activity type and builds the activity through the marketing manager. Next it builds goods
 * records for the ordinary goods list and for the reach-standard goods list, and checks each
 * list's SKUs against running activities that overlap in time. The activity and both goods lists
 * are written to their repositories only after every check has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;

namespace QuaviNia.XTime.Shop.Marketing
{
    public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
    {
        /// <summary>
        /// 新增营销活动
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<ShopMarketingCreateUpdateResponseDto> CreateAsync(ShopMarketingCreateDto input)
        {
            // This starts as the failure result, and only the assignment after the inserts sets
            // Result to true, so every early return reports a rejection.
            var resultDto = new ShopMarketingCreateUpdateResponseDto();
            try
            {

                List<MarketingActivityGoods> inProgressMarketingGoods = new List<MarketingActivityGoods>();
                //判断哪些时间有营销活动
                var inProgressMarketingList = await _marketingRepository.GetListAsync(x => x.Status == ShopMarketingStatus.Enable && x.EndTime > DateTime.Now);
                if (inProgressMarketingList.Count > 0)
                {
                    var inProgressMarketingIds = inProgressMarketingList.Select(x => x.Id).ToList();
                    // The goods of all running activities are loaded in one query and then
                    // filtered in memory for each activity in the overlap checks below.
                    inProgressMarketingGoods = await _marketingActivityGoodsRepository.GetListAsync(x => inProgressMarketingIds.Contains(x.MarketingId));
                }
                // Types not listed in this switch skip these checks altogether.
                switch (input.Type)
                {
                    case ShopMarketingType.Limit:
                    case ShopMarketingType.RedeemPoints:
                    case ShopMarketingType.FullAmountGift:
                    case ShopMarketingType.CombinationBuy:
                    case ShopMarketingType.SeckillActivity:
                        // For these types only a null goods list is rejected; an empty list passes
                        // and simply produces no goods rows.
                        if (input.GoodsList == null)
                            return resultDto;
                        break;
                    case ShopMarketingType.FullAmountReduce:
                    case ShopMarketingType.Discount:
                        //全场参与时 一个活动进行中 则直接返回
                        if (input.GoodsJoinType == ShopMarketingGoodsJoinType.part)
                        {
                            if (input.GoodsList == null || input.GoodsList.Count == 0)
                                return resultDto;
                        }
                        else if (input.GoodsJoinType == ShopMarketingGoodsJoinType.all)
                        {
                            if (inProgressMarketingList.Count > 0)
                            {
                                // A whole-store Discount or FullAmountReduce is rejected if any
                                // running activity of any type overlaps its time range.
                                foreach (var item in inProgressMarketingList)
                                {
                                    // Two ranges overlap when each one starts no later than the
                                    // other ends, so shared endpoints count: a running activity on
                                    // days 1 to 10 and a new one on days 10 to 20 give 1 <= 20 and
                                    // 10 >= 10, so the new one is rejected.
                                    if (item.StartTime <= input.EndTime && item.EndTime >= input.StartTime)
                                    {
                                        return resultDto;
                                    }
                                }
                            }
                        }
                        // Because of ?., a null list gives null rather than 0 and passes this
                        // check, so only an explicitly empty list is rejected.
                        if (input.Type == ShopMarketingType.FullAmountReduce && input.ReachStanderGoodsList?.Count == 0)
                        {
                            return resultDto;
                        }
                        break;
                }
                // The type-specific configuration and the normalized raw Config are passed to the
                // manager as two separate values.
                var jsonConfig = await GetJsonConfig(input, input.Type);

                // A null Config throws a NullReferenceException on ToString, which ends in the
                // catch block and returns the failure result.
                var config = JsonHelper.Deserialize<object>(input.Config.ToString());
                var configJson = JsonHelper.SerializeObject(config);
                // A null LevelIds becomes an empty string; otherwise the ids are comma-joined, so
                // 3 and 7 become "3,7".
                var levelIds = input.LevelIds == null ? string.Empty : input.LevelIds.JoinAsString(",");
                // The repository insert of this entity happens only after the goods checks below
                // have passed, so a rejection there returns before that insert.
                var marketing = await _marketingManager.CreateAsync(input.SiteCode, input.ChannelCode, input.marketingSessionId, input.Title, input.ImgUrl, input.Tag, input.OrderExpire,
                    input.Type, input.Introduce, levelIds,
                    input.StartTime, input.EndTime, input.UseCoupon, input.UseReduction, input.UseRedeemPoints, input.GoodsJoinType, jsonConfig, configJson, input.IsRecommend);
                List<MarketingActivityGoods> marketingActivityGoodsList = new List<MarketingActivityGoods>();
                if (input.GoodsList != null && input.GoodsList.Any())
                {
                    //判断商品是否在进行中的活动
                    if (inProgressMarketingList.Count > 0)
                    {
                        var skuids = input.GoodsList.Select(x => x.SkuId).ToList();
                        //判断是否满足这个时间内的活动
                        foreach (var item in inProgressMarketingList)
                        {
                            // This check applies whatever the new activity's type: an overlapping
                            // whole-store activity rejects it, and so does an overlapping
                            // part-goods activity that already holds any of the same SKUs.
                            if (item.StartTime <= input.EndTime && item.EndTime >= input.StartTime)
                            {
                                if (item.GoodsJoinType == ShopMarketingGoodsJoinType.all)
                                {
                                    return resultDto;
                                }
                                else if (item.GoodsJoinType == ShopMarketingGoodsJoinType.part)
                                {
                                    //判断商品是否在这个时间内参与
                                    var Goods = inProgressMarketingGoods.Where(x => x.MarketingId == item.Id && skuids.Contains(x.GoodsSkuId)).ToList();
                                    if (Goods.Count > 0)
                                    {
                                        return resultDto;
                                    }
                                }
                            }
                        }
                    }

                    //只选取每个商品活动价格最低的一个活动
                    var goodsList = input.GoodsList.GroupBy(x => x.GoodsId).SelectMany(x => x.Where(s => s.PresentPrice == x.Min(c => c.PresentPrice))).ToList();

                    // Every input SKU gets a row, not just the cheapest one; the lowest-price test
                    // only sets the flag passed to the manager.
                    foreach (var goodsDto in input.GoodsList)
                    {
                        // goodsList keeps, for each GoodsId, the SKUs whose PresentPrice equals
                        // that group's minimum, and ties keep all of them; for SKUs priced 80, 60
                        // and 60 under one goods, both 60 SKUs are flagged true and the 80 SKU
                        // false.
                        var existInCurrDiscount = goodsList.Any(x => x.SkuId == goodsDto.SkuId);
                        //当前SKU是否是同一个商品中最低的价格
                        var marketingActivityGoods = await _marketingActivityGoodsManager.CreateAsync(marketing.SiteId, marketing.SiteCode, marketing.ChannelId, marketing.ChannelCode, marketing.Id, marketing.Type, marketing.MarketingSessionId,
                         goodsDto.GoodType, goodsDto.DiscountType, goodsDto.GoodsId, goodsDto.SkuId, goodsDto.Discount,
                        goodsDto.ReduceMoney, goodsDto.PresentPrice, goodsDto.Stock, goodsDto.HtmlUrl, goodsDto.Sort,
                        existInCurrDiscount, goodsDto.DiscountLevel);
                        marketingActivityGoodsList.Add(marketingActivityGoods);
                    }
                }

                List<MarketingActivityGoods> marketingActivityGoodsList1 = new List<MarketingActivityGoods>();
                //满减活动 达标商品
                if (input.ReachStanderGoodsList != null && input.ReachStanderGoodsList.Any())
                {
                    //判断商品是否在进行中的活动
                    if (inProgressMarketingList.Count > 0)
                    {
                        var skuids = input.ReachStanderGoodsList.Select(x => x.SkuId).ToList();
                        foreach (var item in inProgressMarketingList)
                        {
                            // Unlike the ordinary goods check, a whole-store running activity does
                            // not reject here; only an SKU already held by an overlapping running
                            // activity does.
                            if (item.StartTime <= input.EndTime && item.EndTime >= input.StartTime)
                            {
                                //判断商品是否在这个时间内参与
                                var Goods = inProgressMarketingGoods.Where(x => x.MarketingId == item.Id && skuids.Contains(x.GoodsSkuId)).ToList();
                                if (Goods.Count > 0)
                                {
                                    return resultDto;
                                }
                            }
                        }
                    }


                    foreach (var goodsDto in input.ReachStanderGoodsList)
                    {
                        // The lowest-price flag is always false for reach-standard rows.
                        var marketingActivityGoods = await _marketingActivityGoodsManager.CreateAsync(marketing.SiteId, marketing.SiteCode, marketing.ChannelId, marketing.ChannelCode, marketing.Id, marketing.Type, marketing.MarketingSessionId,
                         goodsDto.GoodType, goodsDto.DiscountType, goodsDto.GoodsId, goodsDto.SkuId, goodsDto.Discount,
                        goodsDto.ReduceMoney, goodsDto.PresentPrice, goodsDto.Stock, goodsDto.HtmlUrl, goodsDto.Sort,
                        false, goodsDto.DiscountLevel);
                        marketingActivityGoodsList1.Add(marketingActivityGoods);
                    }
                }
                // The activity is inserted before its goods, and both goods lists are passed even
                // when they are empty.
                await _marketingRepository.InsertAsync(marketing);
                await _marketingActivityGoodsRepository.InsertManyAsync(marketingActivityGoodsList);
                await _marketingActivityGoodsRepository.InsertManyAsync(marketingActivityGoodsList1);
                resultDto = new ShopMarketingCreateUpdateResponseDto { Result = true };
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, pending changes are rolled back, and the
                // caller sees the same unsuccessful result as a rule rejection.
                _logger.LogError(ex, "新增营销活动异常！");
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync();
                }
            }
            // This is either the success result from the end of the try block or the initial
            // default with Result unset.
            return resultDto;
        }
    }
}
