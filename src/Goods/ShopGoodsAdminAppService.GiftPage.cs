/*
 * Returns one page of gift goods for a site and channel. The site and channel codes are first
 * looked up, and an empty paged result comes back if either is unknown. Matching goods are then
 * filtered, ordered, paged and projected, with a separate count giving the total. Any exception is
 * logged and also yields the empty result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;

namespace QuaviNia.XTime.Shop.Goods
{
    /// <summary>
    /// 商品管理应用服务
    /// </summary>
    public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
    {
        /// <summary>
        /// 分页获取赠品列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedResultDto<GoodsGiftPageResponseDto>> GetGiftPage(GoodsGiftPageRequestDto input)
        {
            var result = new PagedResultDto<GoodsGiftPageResponseDto>();
            try
            {
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);

                if (site == null)
                {
                    return result;
                }

                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);

                if (channel == null)
                {
                    return result;
                }

                // Only paging is set here; the order comes from the OrderBy below.
                var sorting = new PagedAndSortedResultRequestDto()
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };

                var query = await _goodsRepository.GetQueryableAsync().ConfigureAwait(false);

                // The filter uses the input codes directly, so the fetched site and channel serve
                // only as existence checks. The keyword filter applies only when the keyword is
                // non-empty and matches names containing it.
                query = query.Where(x => x.IsGift == true && x.SiteCode == input.SiteCode && x.ChannelCode == input.ChannelCode)
                    .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword));

                // Ordering by Id before paging keeps page boundaries consistent between requests.
                var list = query.OrderBy(x => x.Id).PageBy(sorting).Select(x => new GoodsGiftPageResponseDto()
                {
                    Id = x.Id,
                    Name = x.Name,
                    Introduction = x.Introduction,
                    Thumb = x.Thumb,
                    Type = (GoodsGiftType)x.Type
                }).ToList();

                //获取总记录数
                var total = query.Count();

                // The total counts the filtered query without paging, so it is the full match
                // count rather than the page size.
                result = new PagedResultDto<GoodsGiftPageResponseDto>(total, list);
            }
            catch (Exception e)
            {
                // The exception is not rethrown, and the result remains the empty instance created
                // at the start.
                _logger.LogError(e, "分页获取赠品列表异常！");
            }

            return result;
        }
    }
}
