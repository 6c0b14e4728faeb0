/*
 * These methods read marketing activity goods rows, left-join each to its marketing activity, and
 * keep only normal goods whose activity is in progress and whose start/end window contains the
 * current time. Each surviving goods row becomes one MarketingInfoDto mapped from its activity,
 * with a GoodsList holding just that row. Activities are not merged, so an activity with three
 * matching goods yields three DTOs. The first method filters by a set of SKU ids; the second
 * narrows to a single activity with specified goods, found through a goods row id or a marketing
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Marketing;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// 店铺商品查询服务
/// </summary>
public partial class ShopGoodsPublicAppService : ApplicationService, IShopGoodsPublicAppService
{
    /// <summary>
    /// 根据SKU列表查询营销活动及商品信息
    /// </summary>
    /// <param name="input">查询条件</param>
    /// <returns>营销活动及商品信息列表</returns>
    public async Task<List<MarketingInfoDto>> GetMarketingInfoListBySKUAsync(ShopGoodsBySKURequestDto input)
    {
        
        var result = new List<MarketingInfoDto>();
        
        // 1. 获取去重后的SKU列表（用于查询）
        var skuIds = input.SkuIds.Distinct().ToList();
        
        // 2. 查询商品记录
        var marketingQueryable = await _marketingRepository.GetQueryableAsync();
        var marketingGoodsQueryable = await _marketingActivityGoodsRepository.GetQueryableAsync();
        
        // GroupJoin plus SelectMany with DefaultIfEmpty is the LINQ form of a left join from goods
        // rows to activities; the later conditions on activity fields then drop rows that have no
        // activity.
        var queryable = marketingGoodsQueryable
            .GroupJoin(
                marketingQueryable,
                marketingGoods => marketingGoods.MarketingId,
                marketing => marketing.Id,
                (marketingGoods, m) => new { marketingGoods, m })
            .SelectMany(
                x => x.m.DefaultIfEmpty(),
                (x, marketing) => new { Marketing = marketing, MarketingGoods = x.marketingGoods })
            .Where(x =>
                // 按SKU过滤
                skuIds.Contains(x.MarketingGoods.SkuId) && 
                x.MarketingGoods.GoodType == GoodType.Normal &&
                x.Marketing.Status == MarketingStatus.InProgress && // 进行中
                x.Marketing.StartTime <= DateTime.Now && x.Marketing.EndTime >= DateTime.Now);
                

        // The query runs synchronously here; nothing hits the database until this call.
        var lists = queryable.ToList();

        if(lists.Count>0)
        {
            foreach (var list in lists)
            {
                // The DTO takes its activity fields from the joined activity, so equal activity
                // data is repeated across entries.
                var dto = ObjectMapper.Map<Marketing.Marketing, MarketingInfoDto>(list.Marketing);

                // MarketingGoods is the outer side of the join, so it is set on every row the
                // query returns.
                if(list.MarketingGoods != null)
                {
                    var goods = ObjectMapper.Map<Marketing.MarketingActivityGoods, MarketingGoodsDetailDto>(list.MarketingGoods);
                    dto.GoodsList = new List<MarketingGoodsDetailDto> { goods }; // 赋值商品列表
                }

                result.Add(dto);
            }
        }

        return result;
        
    }

    /// <summary>
    /// 根据营销活动id查询营销活动及商品信息（新品发售）
    /// </summary>
    /// <param name="marketingId">营销活动ID</param>
    /// <returns>营销活动及商品信息列表</returns>
    public async Task<List<MarketingInfoDto>> GetMarketingInfoByMarketingIdAsync(Guid id,
    Guid? marketingId)
    {
        var result = new List<MarketingInfoDto>();
        
        // 1. 一次性查询所有相关SKU的商品记录
        var marketingQueryable = await _marketingRepository.GetQueryableAsync();
        var marketingGoodsQueryable = await _marketingActivityGoodsRepository.GetQueryableAsync();
        
        // 2. 构建基础查询
        var baseQueryable = marketingGoodsQueryable
            .GroupJoin(
                marketingQueryable,
                marketingGoods => marketingGoods.MarketingId,
                marketing => marketing.Id,
                (marketingGoods, m) => new { marketingGoods, m })
            .SelectMany(
                x => x.m.DefaultIfEmpty(),
                (x, marketing) => new { Marketing = marketing, MarketingGoods = x.marketingGoods })
            .Where(x =>
                x.Marketing.GoodsJoinType == GoodsJoinType.Specified && // 指定商品参与
                x.MarketingGoods.GoodType == GoodType.Normal && // 普通商品
                x.Marketing.Status == MarketingStatus.InProgress && // 只查询进行中的活动
                x.Marketing.StartTime <= DateTime.Now && x.Marketing.EndTime >= DateTime.Now // 只查询有效时间内的活动
                );
        
        // 3. 根据参数添加额外过滤条件
        if (id != Guid.Empty)
        {
            // 如果提供了SKU ID，先查询对应的MarketingId
            var specificMarketingGoods = await marketingGoodsQueryable
                .Where(mg => mg.Id == id)
                .FirstOrDefaultAsync();
            
            // When id is given but no goods row has it, an empty list is returned at once, and
            // marketingId is never used.
            if (specificMarketingGoods != null)
            {
                baseQueryable = baseQueryable.Where(x => x.MarketingGoods.MarketingId == specificMarketingGoods.MarketingId);
            }
            else
            {
                // 如果找不到指定的SKU，返回空结果
                return result;
            }
        }
        else
        {
            // 如果未提供SKU ID，则按指定的MarketingId过滤
            baseQueryable = baseQueryable.Where(x => x.MarketingGoods.MarketingId == marketingId);
        }
        
        // 4. 执行查询并组装结果
        var allActivities = baseQueryable.ToList();
        
        if (allActivities.Count > 0)
        {
            // As in the SKU lookup, each matching goods row adds its own DTO with a one-item
            // GoodsList.
            foreach (var activity in allActivities)
            {
                var dto = ObjectMapper.Map<Marketing.Marketing, MarketingInfoDto>(activity.Marketing);

                if (activity.MarketingGoods != null)
                {
                    var goods = ObjectMapper.Map<Marketing.MarketingActivityGoods, MarketingGoodsDetailDto>(activity.MarketingGoods);
                    dto.GoodsList = new List<MarketingGoodsDetailDto> { goods };
                }

                result.Add(dto);
            }
        }

        return result;
    }
    
}
