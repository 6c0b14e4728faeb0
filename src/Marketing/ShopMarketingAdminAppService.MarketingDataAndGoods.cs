/*
 * Provides admin helpers for marketing campaigns: flattening key/value pairs out of a JSON tree,
 * totalling a campaign's paid orders, and listing the shop's SKUs that can be added to a campaign.
 * GetMarketingDataAsync reads only paid activity orders for one campaign and folds them into user,
 * order and money totals. MarketingGoodsAsync joins campaigns, in-stock SKUs and their goods for
 * one shop, then drops SKUs already in other running campaigns. For gift campaigns it also narrows
 * rows by which discount levels the caller supplied.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Site;
using System.Linq.Expressions;
using System.Dynamic;
using System.Data;
using System.Security.Cryptography;
using QuaviNia.XTime.Site.Application;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 团长营销-服务
    /// </summary>
    public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
    {
        /// <summary>
        /// Walks a JSON token and adds each node that has both a "key" and a "value" to the expando
        /// object. A node can be visited more than once, both as a grandchild and again inside the
        /// recursion. TryAdd makes those repeats harmless, and the first value seen for a key is
        /// the one kept.
        /// </summary>
        private static void GetKeyValueFromJson(JToken jt, ExpandoObject dy)
        {
            if (jt.HasValues && jt.Children().Any())
            {
                // 遍历子节点
                foreach (var item in jt.Children())
                {
                    // Each direct child is checked for a key/value pair before the code descends
                    // into its own children.
                    GetKeyAndValue(item, dy);
                    if (item.HasValues && item.Children().Any())
                    {
                        foreach (var i in item.Children())
                        {
                            GetKeyAndValue(i, dy);
                            // Recursion starts from the grandchild, so deeper levels are reached
                            // one level at a time.
                            GetKeyValueFromJson(i, dy);
                        }
                    }
                }
            }
            else
            {
                //如果是最后一个节点，进行数据缓存
                GetKeyAndValue(jt, dy);
            }
        }

        // 获取json字符串中的key和value
        private static void GetKeyAndValue(JToken jt, ExpandoObject dy)
        {
            // Only tokens that carry both a "key" and a "value" child produce an entry; any other
            // token is ignored.
            var getToken = jt.SelectToken("key");
            if (getToken != null)
            {
                var token = jt.SelectToken("value");
                if (token != null)
                {

                    // TryAdd leaves an existing member untouched, so a duplicate key never
                    // overwrites an earlier value.
                    dy.TryAdd(getToken.ToString(), token.ToObject<object>());

                }
            }
        }
        
        /// <summary>
        /// 活动统计
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<GetMarketingDataResponseDto> GetMarketingDataAsync(Guid id)
        {
            // This empty response is returned when the campaign is not found or any step throws,
            // so callers get default totals rather than an exception.
            var response = new GetMarketingDataResponseDto();
            try
            {
                var marketing = await _marketingRepository.FindAsync(x => x.Id == id);
                if (marketing == null)
                {
                    return response;
                }

                var result = new GetMarketingDataResponseDto()
                {
                    Id = id
                };

                // Only paid orders count; with none, the totals stay at their defaults.
                var marketingActivityOrders = await _marketingActivityOrdersRepository.GetListAsync(x => x.MarketingId == id && x.PaymentStatus == PaymentStatus.Paid);
                if (marketingActivityOrders.Count > 0)
                {
                    // Example: rows with creators A, A, B, order ids T1, T1, T2 and pay 10, 20, 5
                    // give TotalUser 2, TotalOrder 2 and TotalOrderMoney 35. The money is summed
                    // per row, not per distinct order.
                    result.TotalUser = marketingActivityOrders.DistinctBy(x => x.CreatorId).Count();
                    result.TotalOrder = marketingActivityOrders.DistinctBy(x => x.TotalOrderId).Count();
                    result.TotalOrderMoney = marketingActivityOrders.Sum(x => x.TotalPayMoney);
                }

                response = result;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, and the empty response is returned
                // because `response` is reassigned only after all totals succeed.
                _logger.LogError(e, "活动统计数据异常！");
            }

            return response;
        }
        
        /// <summary>
        /// 注：方式从数据库中获取,注意确保这两个方法在同一个工作单元下，所以才能正常使用
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<PagedResultDto<MarketingGoodsSkuPageResponseDto>> MarketingGoodsAsync(MarketingGoodsPageRequestDto input)
        {
            // DiscountLevelId is a comma-separated list of Guids. Guid.Parse throws on any part
            // that is not a Guid, so an empty segment such as a trailing comma fails the call.
            List<System.Guid> levelIdList = new List<Guid>();
            if (input.DiscountLevelId != null)
            {
                string[] arr_id = input.DiscountLevelId != null ? input.DiscountLevelId.Split(",") : new string[] { };
                levelIdList = input.DiscountLevelId != null ? arr_id.Select(o => System.Guid.Parse(o)).ToList() : new List<Guid>();
            }
            //商品
            var goods = (await _repository_shopGoods.GetQueryableAsync()).Where(x => x.ShopId == input.ShopId && x.DataStatus != DataStatus.Delete && x.IsOutOfStock == false && x.Name.Trim().Contains(input.Search));
            //商品Skus
            var goodsSku = (await _repository_goodsSku.GetQueryableAsync()).Where(x => x.ShopId == input.ShopId && x.DataStatus != DataStatus.Delete && x.Stock > 0);
            // The first join pairs every campaign of the shop with every in-stock SKU of that
            // shop. A SKU therefore appears once per campaign, and the second join attaches its
            // non-deleted, in-stock goods. The list is materialised here, and later filters run in
            // memory.
            var marketingdataList = await (await _marketingRepository
                    .GetQueryableAsync())
                    .Join(goodsSku, x => x.ShopId, c => c.ShopId, (x, c) => new
                    {
                        marketing = x,
                        shopGoodsSku = c
                    })
                    .Join(goods, x => x.shopGoodsSku.GoodsId, c => c.Id, (x, c) => new
                    {
                        x.marketing,
                        x.shopGoodsSku,
                        shopGoods = c
                    })
                    .WhereIf(input.Search != null, x => x.shopGoodsSku.Title.Contains(input.Search) || x.shopGoodsSku.Name.Contains(input.Search) || x.shopGoods.Name.Contains(input.Search))
                    .ToListAsync();

            //过滤所属营销
            var InProgressMarketingIds = new List<Guid>();
            // Type 1 treats every running campaign of the shop except VipPrice ones, and except
            // the current campaign, as conflicting. Type 2 does the same but excludes
            // LimitedTimeDiscount instead. Any other type leaves the list empty, so no SKU is
            // removed for conflicts.
            if ((int)input.Type == 1)
            {
                InProgressMarketingIds = _marketingRepository.GetQueryable().Where(x => x.StartTime <= DateTime.Now && x.EndTime > DateTime.Now && x.ShopId == input.ShopId && x.DataStatus != DataStatus.Delete && x.Id != input.Id && x.Type != ShopMarketingType.VipPrice).Select(x => x.Id).ToList();
            }
            if ((int)input.Type == 2)
            {
                InProgressMarketingIds = _marketingRepository.GetQueryable().Where(x => x.StartTime <= DateTime.Now && x.EndTime > DateTime.Now && x.ShopId == input.ShopId && x.DataStatus != DataStatus.Delete && x.Id != input.Id && x.Type != ShopMarketingType.LimitedTimeDiscount).Select(x => x.Id).ToList();
            }
            if (InProgressMarketingIds != null && InProgressMarketingIds.Count > 0)
            {
                //判断时间段看是否存在进行中活动，如果存在去活动明细中查询是否又购买记录活动不允重复参推
                foreach (var InProgressMarketing in InProgressMarketingIds)
                {
                    // The SKU ids are recomputed on each pass, so later lookups only consider rows
                    // that survived earlier passes.
                    var GoodsSkuIds = marketingdataList.Select(x => x.shopGoodsSku.Id).ToList();
                    var marketingGoods = await _repository_marketingActivityGoods.GetListAsync(x => x.MarketingId == InProgressMarketing && GoodsSkuIds.Contains(x.SkuId));
                    if (marketingGoods != null)
                    {
                        var SkuIds = marketingGoods.Select(x => x.SkuId).ToList();
                        // A SKU already registered in a running campaign is removed from every
                        // row, whichever campaign that row is paired with.
                        marketingdataList = marketingdataList.Where(x => !SkuIds.Contains(x.shopGoodsSku.Id)).ToList();
                    }
                }
            }

            //数据转换
            var skuList = marketingdataList.Select(x => new MarketingGoodsSkuPageResponseDto()
            {
                SkuId = x.shopGoodsSku.Id,
                Title = x.shopGoodsSku.Title,
                Name = x.shopGoodsSku.Name,
                CostPrice = x.shopGoodsSku.CostPrice,
                Images = x.shopGoodsSku.Images,
                Thumb = x.shopGoodsSku.Thumb,
                MarketPrice = x.shopGoodsSku.MarketPrice,
                Price = x.shopGoodsSku.Price,
                Specifications = x.shopGoodsSku.Specifications,
                Stock = x.shopGoodsSku.Stock,
                GoodsInfo = new QuaviNia.XTime.Shop.Marketing.Dto.Admin.MarketingGoodsDto()
                {
                    GoodsId = x.shopGoods.Id,
                    IsRecommend = x.shopGoods.IsRecommend,
                    Name = x.shopGoods.Name,
                    Synopsis = x.shopGoods.Synopsis,
                    Thumbs = x.shopGoods.Thumb.Split(",").ToList(),
                    VideoUrl = x.shopGoods.VideoUrl
                },
                MarketingInfo = new QuaviNia.XTime.Shop.Marketing.Dto.Admin.MarketingDto()
                {
                    MarketingId = x.marketing.Id,
                    Title = x.marketing.Title,
                    Type = x.marketing.Type,
                    EndTime = x.marketing.EndTime,
                    StartTime = x.marketing.StartTime,
                    Introduce = x.marketing.Introduce
                }
            });



            //判断活动是折扣活动，过滤没没设置折扣等级价格的商品
            if (input.Type == ShopMarketingType.Gift)
            {
                // With exactly six level ids supplied, rows paired with Discount campaigns are
                // dropped.
                if (levelIdList.Count == 6)
                {
                    skuList = skuList.Where(x => x.MarketingInfo.Type != ShopMarketingType.Discount);
                }

                // The level check runs only when at least one level id was given.
                if (levelIdList.Count > 0)

                {

                    for (int i = 1; i <= 6; i++)

                    {

                        // Example: with two level ids, levels 3, 4, 5 and 6 must each have an
                        // entry in the row's DiscountLevelPrice. With six ids, no level is
                        // checked.
                        if (levelIdList.Count < i)

                        {

                            var level = i;
                            // `level` copies `i` so each deferred Where captures its own value
                            // rather than the loop variable's final value.
                            skuList = skuList.Where(x => x.GoodsInfo.DiscountLevelPrice.Where(x => x.DiscountLevel == level).Any());

                        }

                    }
                }
            }
            // There is no Skip or Take, so every remaining row is returned. The total counts rows,
            // which includes a SKU once per paired campaign, and the deferred query is enumerated
            // twice: once for the count and once for the list.
            return new PagedResultDto<MarketingGoodsSkuPageResponseDto>((int)skuList.Select(x => x.SkuId).Count(), skuList.ToList());
        }
        
    }
}
