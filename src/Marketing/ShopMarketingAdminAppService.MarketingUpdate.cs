/*
 * Updates an existing marketing activity and replaces its goods, after checks that reject the
 * change and return a failure result. A stored activity is editable only if it exists, is not
 * DELETED, and is not an ENABLE activity whose start time has passed. The other ENABLE activities
 * that have not yet ended, and their goods, are loaded once and reused to find time overlaps and
 * shared SKUs. New goods entities are built first; the old goods are deleted, then the activity is
 * updated and the new goods are inserted, and an exception rolls the unit of work back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 营销管理
    /// </summary>
    public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
    {
        /// <summary>
        /// 修改营销
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<ShopMarketingCreateUpdateResponseDto> UpdateMarketingAsync(Guid id, ShopMarketingUpdateDto input)
        {
            // Each rejected check returns this object as constructed, so Result becomes true only
            // at the end of a full update.
            ShopMarketingCreateUpdateResponseDto result = new ShopMarketingCreateUpdateResponseDto();
            try
            {
                //资格验证
                var marketing = await _marketingRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
                if (marketing == null)
                {
                    return result;
                }

                // An ENABLE activity that is running now (start ≤ now ≤ end) cannot be edited.
                if (marketing.StartTime <= DateTime.Now && marketing.EndTime >= DateTime.Now && marketing.Status == Status.ENABLE)
                {
                    return result;
                }
                // An ENABLE activity that has already ended cannot be edited either; with the
                // check above, an ENABLE activity passes only if its start time is still in the
                // future.
                if (marketing.StartTime < DateTime.Now && marketing.EndTime < DateTime.Now && marketing.Status == Status.ENABLE)
                {
                    return result;
                }

                if (marketing.Status == Status.DELETED)
                {
                    return result;
                }

                //判断库中是否超过2个进行中的营销
                List<MarketingActivityGoods> allGoodsList = new List<MarketingActivityGoods>();
                // Other ENABLE activities whose end time is still ahead, started or not; the
                // activity being edited is excluded so it never conflicts with itself.
                var inProgressMarketings = await _marketingRepository.GetListAsync(x => x.Status == Status.ENABLE && x.EndTime > DateTime.Now && x.Id != id).ConfigureAwait(false);
                if (inProgressMarketings.Count > 0)
                {
                    var inProgressMarketingIds = inProgressMarketings.Select(x => x.Id).ToList();
                    // Goods of every such activity are fetched in one query and filtered in memory
                    // by MarketingId in both SKU checks below.
                    var inProGoods = await _marketingActivityGoodsRepository.GetListAsync(x => inProgressMarketingIds.Contains(x.MarketingId)).ConfigureAwait(false);
                    allGoodsList = inProGoods;
                }

                // The branch uses the stored type of the activity, not the type in the input.
                ShopMarketingType shopMarketingType = marketing.Type;

                switch (shopMarketingType)
                {
                    case ShopMarketingType.收藏有礼:
                    case ShopMarketingType.组合折扣:
                    case ShopMarketingType.订单满增:
                    case ShopMarketingType.订单满减:
                    case ShopMarketingType.限时折扣:
                        // For these types only a null GoodsList is rejected; an empty list passes
                        // and leaves the activity with no goods.
                        if (input.GoodsList == null)
                            return result;
                        break;
                    case ShopMarketingType.团购活动:
                    case ShopMarketingType.满优惠活动:
                        if (input.GoodsJoinType == ShopMarketingGoodsJoinType.活动商品选择)
                        {
                            // When goods are chosen one by one, at least one must be given.
                            if (input.GoodsList == null || input.GoodsList.Count == 0) return result;
                        }
                        else if (input.GoodsJoinType == ShopMarketingGoodsJoinType.全部商品参加)
                        {
                            // When all goods take part, any time overlap with another running or
                            // upcoming ENABLE activity rejects the update, whatever goods that
                            // activity holds.
                            if (inProgressMarketings.Count > 0)
                            {
                                foreach (var inPorgress in inProgressMarketings)
                                {
                                    //是否已经存在营销时间
                                    if ((inPorgress.StartTime <= input.EndTime && inPorgress.EndTime >= input.StartTime))
                                    {
                                        return result;
                                    }
                                }
                            }
                        }
                        // A 满优惠活动 request must list reach-standard goods, but only an empty list
                        // is rejected here; a null list passes.
                        if (input.Type == ShopMarketingType.满优惠活动 && input?.ReachStanderGoodsList?.Count == 0)
                            return result;
                        break;
                }

                List<MarketingActivityGoods> goodsList = new List<MarketingActivityGoods>(); ;
                if (input.GoodsList != null && input.GoodsList.Any())
                {
                    if (inProgressMarketings.Count > 0)
                    {
                        var goodsSkuIds = input.GoodsList.Select(x => x.SkuId).ToList();
                        foreach (var inProgressMarketing in inProgressMarketings)
                        {
                            // Two periods overlap when each starts no later than the other ends,
                            // ends included: an activity from day 1 to day 10 overlaps an input
                            // from day 10 to day 20.
                            if (inProgressMarketing.StartTime <= input.EndTime && inProgressMarketing.EndTime >= input.StartTime)
                            {
                                // An overlapping activity that covers all goods shares every SKU,
                                // so any goods list conflicts with it.
                                if (inProgressMarketing.GoodsJoinType == ShopMarketingGoodsJoinType.全部商品参加)
                                {
                                    return result;
                                }
                                else if (inProgressMarketing.GoodsJoinType == ShopMarketingGoodsJoinType.活动商品选择)
                                {
                                    // For an overlapping activity with selected goods, the update
                                    // is rejected as soon as one SKU in the input is already among
                                    // that activity's goods.
                                    var sameGoods = allGoodsList.Where(x => inProgressMarketing.Id == x.MarketingId && goodsSkuIds.Contains(x.SkuId)).ToList();
                                    if (sameGoods.Count > 0)
                                    {
                                        return result;
                                    }
                                }
                            }
                        }
                    }

                    //过滤同商品最低价
                    var smallestList = input.GoodsList.GroupBy(x => x.GoodsId).SelectMany(x => x.Where(s => s.PresentPrice == x.Min(c => c.PresentPrice))).ToList();
                    using (var enumerator = input.GoodsList.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            var goodsDto = enumerator.Current;
                            // Marks whether this DTO is among the lowest-priced entries for its
                            // goods, which is passed on as the IsSmallest flag.
                            bool IsSmallest = smallestList.Any(x => goodsDto == x);
                            // The entity is only built here; it is inserted after the old goods
                            // are deleted.
                            var goods = await _marketingActivityGoodsManager.CreateAsync(marketing.SiteId, marketing.SiteCode, marketing.ChannelId, marketing.ChannelCode,
                                marketing.Id,
                                marketing.Type,
                                marketing.MarketingSessionId,
                                goodsDto.GoodType,
                                goodsDto.DiscountType,
                                goodsDto.GoodsId,
                                goodsDto.SkuId,
                                goodsDto.Discount,
                                goodsDto.ReduceMoney,
                                goodsDto.PresentPrice,
                                goodsDto.Stock,
                                goodsDto.HtmlUrl,
                                goodsDto.Sort,
                                IsSmallest,
                                goodsDto.DiscountLevel
                            ).ConfigureAwait(false);
                            goodsList.Add(goods);
                        }
                    }
                }

                List<MarketingActivityGoods> reachStanderGoodsList = new List<MarketingActivityGoods>();
                if (input.ReachStanderGoodsList != null && input.ReachStanderGoodsList.Any())
                {
                    if (inProgressMarketings.Count > 0)
                    {
                        var goodsSkuIds = input.ReachStanderGoodsList.Select(x => x.SkuId).ToList();
                        foreach (var inProgressMarketing in inProgressMarketings)
                        {
                            // Reach-standard goods are compared by SKU with every overlapping
                            // activity, without looking at that activity's GoodsJoinType.
                            if (inProgressMarketing.StartTime <= input.EndTime && inProgressMarketing.EndTime >= input.StartTime)
                            {
                                var sameGoods = allGoodsList.Where(x => inProgressMarketing.Id == x.MarketingId && goodsSkuIds.Contains(x.SkuId)).ToList();
                                if (sameGoods.Count > 0)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                    foreach (var goodsDto in input.ReachStanderGoodsList!)
                    {
                        // Reach-standard goods are always created with the IsSmallest flag false.
                        var goods = await _marketingActivityGoodsManager.CreateAsync(marketing.SiteId, marketing.SiteCode, marketing.ChannelId, marketing.ChannelCode,
                                marketing.Id,
                                marketing.Type,
                                marketing.MarketingSessionId,
                                goodsDto.GoodType,
                                goodsDto.DiscountType,
                                goodsDto.GoodsId,
                                goodsDto.SkuId,
                                goodsDto.Discount,
                                goodsDto.ReduceMoney,
                                goodsDto.PresentPrice,
                                goodsDto.Stock,
                                goodsDto.HtmlUrl,
                                goodsDto.Sort,
                                false,
                                goodsDto.DiscountLevel
                            ).ConfigureAwait(false);
                        reachStanderGoodsList.Add(goods);
                    }
                }

                #region 更新营销商品

                // All goods currently linked to this activity are deleted, so the saved goods are
                // exactly the two new lists and not a merge with the old ones.
                var oldGoods = await _marketingActivityGoodsRepository.GetListAsync(x => x.MarketingId == id).ConfigureAwait(false);
                if (oldGoods.Count > 0)
                {
                    await _marketingActivityGoodsRepository.DeleteManyAsync(oldGoods).ConfigureAwait(false);
                }

                #endregion

                // The config JSON is built from the input and the type given in the input.
                var json = await GetJsonConfig(input, input.Type).ConfigureAwait(false);
                var jsonConfig = JsonHelper.Deserialize<object>(input.Config.ToString());
                // The input Config is parsed from its string form and serialized again before it
                // is stored.
                var jsonResult = JsonHelper.SerializeObject(jsonConfig);
                // Level ids are joined with commas, so [3, 7] becomes "3,7"; an empty list stores
                // null.
                var levelIdStr = input.LevelIds.Any() ? string.Join(",", input.LevelIds) : null;
                // The manager applies the new values to the loaded entity, and the repository call
                // below saves it.
                await _marketingManager.UpdateAsync(marketing, input.marketingSessionId, input.Title, input.ImgUrl, input.Tag, input.OrderExpire, input.Introduce, levelIdStr,
                    input.StartTime, input.EndTime, input.UseCoupon, input.UseReduction, input.UseRedeemPoints, input.GoodsJoinType, json, jsonResult, input.IsRecommend);
                await _marketingRepository.UpdateAsync(marketing).ConfigureAwait(false);
                // Goods lists are inserted after the activity update; if either insert throws, the
                // catch rolls back the earlier deletion and update.
                await _marketingActivityGoodsRepository.InsertManyAsync(goodsList).ConfigureAwait(false);
                await _marketingActivityGoodsRepository.InsertManyAsync(reachStanderGoodsList).ConfigureAwait(false);
                result = new ShopMarketingCreateUpdateResponseDto() { Result = true };
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, pending changes are rolled back, and the
                // caller receives the failure result.
                _logger.LogError(e, $"更新营销活动异常！");
                // Rollback runs only when a unit of work is active; without one, changes already
                // saved stay saved.
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }
            // Reached after a success or after a caught exception; after an exception, Result is
            // still not true.
            return result;
        }
    }
}
