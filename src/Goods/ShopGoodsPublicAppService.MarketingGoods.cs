/*
 * Finds the marketing activities currently running for one goods item and returns each as a DTO
 * that carries its matching goods rows. One joined query keeps the rows for that goods whose
 * activity has status 1 and a start-to-end window containing the local time. Those rows then feed
 * either the single requested activity or every activity they name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Shop.Goods.Public.Dto;

namespace QuaviNia.XTime.Shop.Goods;

public partial class ShopGoodsPublicAppService : ApplicationService, IShopGoodsPublicAppService
{
    /// <summary>
    /// Returns an empty list when no activity matches, and at most one entry when marketingId is
    /// set.
    /// </summary>
    public async Task<List<MarketingInfoDto>> GetMarketingGoodsListAsync(Guid id, Guid? marketingId)
    {
        var marketingQueryable = await _marketingRepository.GetQueryableAsync();
        var marketingGoodsQueryable = await _marketingActivityGoodsRepository.GetQueryableAsync();
        // Left-joins activity goods to their activities and filters on goods id, good type 1 and
        // the activity's status and time window. ToList materializes the rows, so all later
        // filtering runs in memory.
        var marketingList = marketingGoodsQueryable.GroupJoin(marketingQueryable, marketingGoods => marketingGoods.MarketingId,
                marketing => marketing.Id, (marketingGoods, m) => new { marketingGoods, m })
            .SelectMany(h => h.m.DefaultIfEmpty(), (arg, mm) => new { Marketing = mm, MarketingGoods = arg.marketingGoods })
            .Where(x => x.MarketingGoods.GoodsId == id && (int)x.MarketingGoods.GoodType == 1 && (int)x.Marketing.Status == 1
                        && DateTime.Now >= x.Marketing.StartTime && DateTime.Now <= x.Marketing.EndTime)
            .Select(x => new MarketingGoodsDetailDto()
            {
                Id = x.MarketingGoods.Id,
                MarketingId = x.MarketingGoods.MarketingId,
                Type = (int)x.MarketingGoods.Type,
                DiscountType = x.MarketingGoods.DiscountType,
                GoodsId = x.MarketingGoods.GoodsId,
                SkuId = x.MarketingGoods.SkuId,
                Discount = x.MarketingGoods.Discount,
                PresentPrice = x.MarketingGoods.PresentPrice,
                Stock = x.MarketingGoods.Stock,
                IsDefault = x.MarketingGoods.IsDefault,
                DiscountLevel = x.MarketingGoods.DiscountLevel,
            }).ToList();
        var result = new List<MarketingInfoDto>();
        if (marketingId.HasValue)
        {
            // The requested activity is re-read with the same status and time checks, so an
            // inactive or expired id gives an empty result.
            var marketing = await _marketingRepository.FindAsync(x => x.Id == marketingId && (int)x.Status == 1 && x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now);
            if (marketing != null)
            {
                var item = ObjectMapper.Map<Marketing.Marketing, MarketingInfoDto>(marketing);
                var goodsList = marketingList.Where(x => x.GoodsId == id && x.MarketingId == marketing.Id && x.Type == 1).ToList();
                item.GoodsList = goodsList;
                result.Add(item);
            }
        }
        else
        {
            if (marketingList.Any())
            {
                // Example: rows for activity A (two rows) and B (one row) give ids [A, B], one
                // repository read and two DTOs.
                var marketingIdList = marketingList.Select(x => x.MarketingId).Distinct().ToList();
                var marketings = await _marketingRepository.GetListAsync(x => marketingIdList.Contains(x.Id));
                foreach (var item in marketings)
                {
                    var mark = ObjectMapper.Map<Marketing.Marketing, MarketingInfoDto>(item);
                    // Only rows with type 1 are attached, so an activity whose rows all have
                    // another type still appears, with an empty goods list.
                    var goodsList = marketingList.Where(x => x.MarketingId == item.Id && x.Type == 1).ToList();
                    mark.GoodsList = goodsList;
                    result.Add(mark);
                }
            }
        }
        return result;
    }
}
