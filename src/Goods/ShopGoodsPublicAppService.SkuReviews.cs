/*
 * Returns one page of approved, non-hidden reviews for a single SKU within a site and channel,
 * together with counts of bad, medium and good reviews. The site and channel codes are checked
 * first. A single filtered query then serves both the star-bucket counts and the paged list. The
 * caller gets an empty response when a lookup fails or an exception occurs, never an error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Shop.Goods.Public;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Repositories;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Shared;
using QuaviNia.XTime.Shop.Domain.Shared.Enum;
using QuaviNia.XTime.Common;
using Volo.Abp.Uow;
using PagedAndSortedResultRequestDto = Volo.Abp.Application.Dtos.PagedAndSortedResultRequestDto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Goods;

public partial class ShopGoodsPublicAppService : ApplicationService, IShopGoodsPublicAppService
{
    [UnitOfWork]
    public async Task<ShopGoodsSkuReviewsPageResponseDto> ShopGoodsSkuReviewsPageAsync(
        ShopGoodsSkuReviewsPageRequestDto input)
    {
        // Stays empty unless every step below succeeds.
        var response = new ShopGoodsSkuReviewsPageResponseDto();
        try
        {
            //  商城校验
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (site == null)
            {
                // An unknown site code returns no counts and no list.
                return response;
            }

            var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
            if (channel == null)
            {
                return response;
            }

            var query = await _orderGoodsReviewsRepository.GetQueryableAsync().ConfigureAwait(false);

            query = query.Where(x => x.ChannelCode == input.ChannelCode && x.SiteCode == input.SiteCode &&
                                     x.Status == GoodsReviewsStatus.Passed && x.IsHidden == false &&
                                     x.SkuId == input.SkuId);

            // These counts are taken before the ReviewType filter, so they cover all buckets: 1
            // star is bad, 2–3 is medium and 4–5 is good. A star value outside 1–5 would be
            // counted only in AllCount.
            var result = new ShopGoodsSkuReviewsPageResponseDto()
            {
                AllCount = query.Count(),
                BadCount = query.Where(x => x.Star == 1).Count(),
                MediumCount = query.Where(x => x.Star >= 2 && x.Star <= 3).Count(),
                GoodCount = query.Where(x => x.Star >= 4 && x.Star <= 5).Count(),
            };

            if (input.ReviewType is not null)
            {
                // A null ReviewType, or a value with no matching case, leaves the query
                // unfiltered.
                query = input.ReviewType switch
                {
                    ShopGoodsReviewType.Bad => query.Where(x => x.Star == 1),
                    ShopGoodsReviewType.Medium => query.Where(x => x.Star >= 2 && x.Star <= 3),
                    ShopGoodsReviewType.Good => query.Where(x => x.Star >= 4 && x.Star <= 5),
                    _ => query
                };
            }

            var requestDto = new PagedAndSortedResultRequestDto();
            requestDto.MaxResultCount = input.PageSize;
            requestDto.SkipCount = input.GetSkipCount();
            // This count is taken after the type filter, so TotalCount matches the paged list
            // rather than AllCount.
            var count = query.Count();

            //评论列表

            var list = query
                .OrderByDescending(x => x.CreateTime)
                .PageBy(requestDto)
                .ToList()
                .Select(x =>
                {
                    // ToList runs first, so mapping and masking happen in memory instead of being
                    // translated into the query.
                    var map = ObjectMapper.Map<OrderGoodsReviews, ShopGoodsSkuReviewsDto>(x);
                    if (x.IsAnonymous && !string.IsNullOrEmpty(x.UserName))
                    {
                        // Keeps the first and last characters, so "Alice" becomes "A*****e" and a
                        // one-character name "A" becomes "A*****A".
                        map.UserName = x.UserName.Substring(0, 1) + "*****" + x.UserName.Substring(x.UserName.Length - 1,
                            1);
                    }

                    return map;
                }).ToList();
            
            result.ShopGoodsSkuReviews = new PagedResultDto<ShopGoodsSkuReviewsDto>()
            {
                Items = list,
                TotalCount = count
            };

            
            // Assigned only at the end, so an exception in any earlier step leaves the empty
            // response.
            response = result;


        }
        catch (Exception e)
        {
            // The exception is logged and swallowed, and the caller still receives a response.
            _logger.LogError(e, "获取商品Sku评价列表异常");
        }

        return response;
    }
}
