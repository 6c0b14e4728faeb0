/*
 * Returns one page of released SKUs of released goods for a site and channel, optionally narrowed
 * by category and keyword, each paired with its parent goods details. Queries from the goods, SKU
 * and goods-category repositories are joined into one filtered query. That query is ordered by the
 * goods Sort value in descending order, paged, loaded and projected into DTOs. A separate count
 * over the same query gives the total. Any exception is logged and an empty page is returned
 * instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.EnumAndConst;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;

namespace QuaviNia.XTime.Shop.Goods;

[Authorize]
public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
{
    
    #region 获取商品Sku
    /// <summary>
    /// 获取商品Sku
    /// </summary>
    public async Task<PagedResultDto<GoodsSkuPageResponseDto>> GetGoodsSkuPageResultAsync(GoodsSkuPageRequestDto input)
    {
        // Created up front so that a failure in the try block still returns an empty page rather
        // than null.
        var result = new  PagedResultDto<GoodsSkuPageResponseDto>();
        try
        {
            
            IQueryable<Goods> goodsQuery = await _goodsRepository.GetQueryableAsync().ConfigureAwait(false);
            IQueryable<GoodsSKU> goodsSkuQuery = await _goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);
            IQueryable<GoodsCategories> goodsInCategoriesQuery = await _goodsCategoriesRepository.GetQueryableAsync().ConfigureAwait(false);
            // With no CategoryId (null or an empty Guid) every goods id that has a category link
            // passes. Distinct stops goods listed in several categories from repeating their SKUs
            // in the join.
            var idsGoodsInCategoriesQuery = goodsInCategoriesQuery
                .WhereIf(input.CategoryId != null && input.CategoryId != Guid.Empty, x => x.CategoryId.Equals(input.CategoryId) )
                .Select(x => new { goodsId = x.GoodsId }).Distinct();
            
            // Both joins are inner joins, so each row is one SKU with its goods. Goods without any
            // category link never appear.
            var queryable = goodsQuery.Join(idsGoodsInCategoriesQuery,
                        shopGoods => shopGoods.Id, goodsCategories => goodsCategories.goodsId,
                        (shopGoods, goodsCategories) => new { shopGoods, goodsCategories })
                    .Join(goodsSkuQuery,
                        h => h.shopGoods.Id,
                        shopGoodsSKU => shopGoodsSKU.GoodsId,
                        (goodsAndCategories, shopGoodsSKU) =>
                            new { ShopGoods = goodsAndCategories.shopGoods, ShopGoodsSku = shopGoodsSKU })
                    .Where(x => x.ShopGoods.SiteCode == input.SiteCode &&
                                x.ShopGoods.ChannelCode == input.ChannelCode &&
                                (int)x.ShopGoods.Status == (int)GoodsStatus.Release &&
                                (int)x.ShopGoodsSku.Status == (int)GoodsSKUStatus.Release)
                    .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => (x.ShopGoods.Name.Contains(input.Keyword) || x.ShopGoodsSku.Title.Contains(input.Keyword) || x.ShopGoodsSku.Name.Contains(input.Keyword)));

            var pageRequest = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };
            // ToList loads the page before the projection, so the Thumb split runs in memory. For
            // example, "a.jpg,b.jpg" becomes two Thumbs entries.
            var marketingGoodsSkuList = queryable.OrderByDescending(x=>x.ShopGoods.Sort).PageBy(pageRequest).ToList().Select(x => new GoodsSkuPageResponseDto
            {
                SkuId = x.ShopGoodsSku.Id, Title = x.ShopGoodsSku.Title, Name = x.ShopGoodsSku.Name, CostPrice = x.ShopGoodsSku.CostPrice,
                Images = x.ShopGoodsSku.Images, Thumb = x.ShopGoodsSku.Thumb, MarketPrice = x.ShopGoodsSku.MarketPrice, Price = x.ShopGoodsSku.Price,
                Specifications = x.ShopGoodsSku.Specifications, Stock = x.ShopGoodsSku.Stock, GoodsInfo = new MarketingGoodsDto
                {
                    GoodsId = x.ShopGoods.Id, IsRecommend = x.ShopGoods.IsRecommend, Name = x.ShopGoods.Name,
                    Synopsis = x.ShopGoods.Synopsis, Thumbs = x.ShopGoods.Thumb.Split(",").ToList(), VideoUrl = x.ShopGoods.VideoUrl
                }
            }).ToList();//获取商品
            // Counts the unpaged query, so the total covers every match and not just this page.
            long totalCount = queryable.Count();
            result = new PagedResultDto<GoodsSkuPageResponseDto>(totalCount, marketingGoodsSkuList);
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so callers see an empty page on failure.
            _logger.LogError(ex, "分页获取商品Sku信息异常！");
            
        }

        return result;
    }
    #endregion
}
