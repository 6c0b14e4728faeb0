/*
 * Returns one page of goods for a site and channel, optionally narrowed by category, keyword,
 * type, status, recommend and gift flags, and attaches each item's SKU list. Missing site or
 * channel, or any exception, yields an empty result. When a marketing time window is given,
 * CheckMarketingGoodSku supplies the SKUs already in a marketing activity, and each SKU is flagged
 * with MarketingType 1 or 0.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.MultiTenancy;
using QuaviNia.XTime.Shop.Goods.Admin;
using Volo.Abp;

namespace QuaviNia.XTime.Shop.Goods
{
    public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
    {
        /// <summary>
        /// 分页获取商品列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedResultDto<GoodsPageResponseDto>> GetListByPageAsync(GoodsPageRequestDto input)
        {
            // This empty result is what the early returns and the catch block hand back.
            PagedResultDto<GoodsPageResponseDto> resultDto = new PagedResultDto<GoodsPageResponseDto>();

            try
            {
                //查询商城，判断是否存在
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                // A missing site returns an empty page rather than throwing.
                if (site == null)
                {
                    return resultDto;
                }
                //查询渠道，判断是否存在
                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode);
                if (channel == null)
                {
                    return resultDto;
                }

                //列表
                PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto() { MaxResultCount = input.PageSize, SkipCount = input.GetSkipCount() };

                // Both queryables are only composed here; the database is queried at ToList and
                // Count.
                var queryGoods = await _goodsRepository.GetQueryableAsync();
                var queryGoodsCategories = await _goodsCategoriesRepository.GetQueryableAsync();

                //一个商品对应多个类别，类别存在多商城情况，所以找商品ID的时候要过滤商城，但拿商品对应类别的时候不需要过滤
                var goodIds = queryGoodsCategories.WhereIf(input.CategoryId.HasValue && input.CategoryId != Guid.Empty, x => x.CategoryId.Equals(input.CategoryId))
                                .Select(x => new { goodsId = x.GoodsId }).Distinct();

                // The join with distinct goods ids keeps a goods with several categories from
                // appearing more than once. Without a category filter, goodIds still holds only
                // goods that have at least one category row, so uncategorised goods are left out.
                var goods = queryGoods.Join(goodIds, goods => goods.Id, gc => gc.goodsId, (goods, gc) => new { Goods = goods })
                                  .Where(x => x.Goods.ChannelCode == input.ChannelCode && x.Goods.SiteCode == input.SiteCode)
                                  .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Goods.Name.Contains(input.Keyword))
                                  .WhereIf(input.Type.HasValue, x => (int?)x.Goods.Type == input.Type)
                                  .WhereIf(input.Status.HasValue, x => (int?)x.Goods.Status == input.Status)
                                  .WhereIf(input.IsRecommend.HasValue, x => (bool?)x.Goods.IsRecommend == input.IsRecommend)
                                  .WhereIf(input.IsGift.HasValue, x => (bool?)x.Goods.IsGift == input.IsGift);

                // Ordering by Id gives a stable order, so consecutive pages neither repeat nor
                // skip items.
                var dataList = goods.OrderBy(x => x.Goods.Id).PageBy(requestDto)
                   .Select(x => new GoodsPageResponseDto()
                   {
                       GoodsId = x.Goods.Id,
                       Thumb = x.Goods.Thumb,
                       Name = x.Goods.Name,
                       Type = x.Goods.Type,
                       Price = x.Goods.Price,
                       Status = x.Goods.Status,
                       IsRecommend = x.Goods.IsRecommend
                   }).ToList();

                //获取规格数据
                if (dataList.Any())
                {
                    // All SKUs for the page's goods are loaded in a single query instead of one
                    // query per goods.
                    var goodIdList = dataList.Select(x => x.GoodsId).ToList();
                    var goodsSkuList = await _goodsSkuRepository.GetListAsync(s => goodIdList.Contains(s.GoodsId));
                    var marketingGoodSkuIds = new List<(Guid marketingId, Guid goodsSkuId)>();

                    // The marketing lookup needs SKUs and both ends of the window; otherwise the
                    // list stays empty and every SKU gets MarketingType 0.
                    if (goodsSkuList.Any() && input.MarketingStartTime.HasValue && input.MarketingEndTime.HasValue)
                    {
                        var goodsSkuIds = goodsSkuList.Select(x => x.Id).ToList();

                        marketingGoodSkuIds = await CheckMarketingGoodSku(input.MarketingStartTime.Value, input.MarketingEndTime.Value, goodsSkuIds);
                    }

                    //营销期间的商品和规格只能添加一个营销活动
                    dataList.ForEach(x =>
                    {
                        var specificationList = new List<dynamic>();

                        foreach (var item in goodsSkuList.Where(sku => sku.GoodsId.Equals(x.GoodsId)).ToList())
                        {
                            // When no match is found, FirstOrDefault on the value tuple returns
                            // default, whose marketingId is Guid.Empty, which maps to
                            // MarketingType 0.
                            var isExist = marketingGoodSkuIds.FirstOrDefault(y => y.goodsSkuId.Equals(item.Id));

                            // Each SKU becomes an anonymous object stored through a dynamic list,
                            // so its field names are the shape the caller receives.
                            var skuInfo = new
                            {
                                SKUId = item.Id,
                                SKUName = item.SkuName,
                                MarketingPrice = item.MarketingPrice ?? 0,
                                Stock = item.Stock,
                                MarketingType = isExist.marketingId == Guid.Empty ? 0 : 1
                            };

                            specificationList.Add(skuInfo);
                        }

                        // Goods with no SKUs get an empty list, not null.
                        x.Specification = specificationList;

                    });
                }

                // Count runs on the filtered but unpaged query, so the total covers all matching
                // goods, not just this page.
                var totalCount = goods.Count();

                resultDto = new PagedResultDto<GoodsPageResponseDto>(totalCount, dataList);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; resultDto is replaced only at the end of
                // the try block, so the caller gets the empty result.
                _logger.LogError(ex, "分页获取商品列表异常！");
            }

            return resultDto;
        }
    }
}
