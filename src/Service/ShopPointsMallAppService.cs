/*
 * Answers read-only queries for a points mall: a paged list of goods that can be exchanged now,
 * and the full detail of one activity goods item. The list method checks the site and channel,
 * then gathers released activities running at this moment, keeps their goods with stock left,
 * limits them to goods listed under the channel (and category, if given), and joins them to SKUs
 * to count and page. The detail method finds one activity goods row, then fills the activity
 * state, SKU, goods and goods info, each only when its record is found. Both methods catch every
 * exception, log it and return a default DTO instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.PointsMall;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Service
{
    /// <summary>
    /// Every caller must be authenticated; each method is also marked RemoteService(false), so ABP
    /// does not publish it as an automatic HTTP endpoint.
    /// </summary>
    [Authorize]
    public class ShopPointsMallAppService : ApplicationService, IShopPointsMallAppService
    {
        /// <summary>
        /// All repositories come from the constructor and are only read in this class; no method
        /// here inserts, updates or deletes.
        /// </summary>
        private readonly ISitesRepository _sitesRepository;
        private readonly IChannelsRepository _channelRepository;
        private readonly IPointsMallActivityRepository _pointsMallActivityRepository;
        private readonly IPointsMallActivityGoodsRepository _pointsMallActivityGoodsRepository;
        private readonly IGoodsCategoriesRepository _goodsCategoriesRepository;
        private readonly IGoodsSkuRepository _goodsSkuRepository;
        private readonly IGoodsRepository _goodsRepository;
        private readonly IGoodsInfoRepository _goodsInfoRepository;
        private readonly ILogger<ShopPointsMallAppService> _logger;

        public ShopPointsMallAppService(
            ISitesRepository sitesRepository,
            IChannelsRepository channelRepository,
            IPointsMallActivityRepository pointsMallActivityRepository,
            IPointsMallActivityGoodsRepository pointsMallActivityGoodsRepository,
            IGoodsCategoriesRepository goodsCategoriesRepository,
            IGoodsSkuRepository goodsSkuRepository,
            IGoodsRepository goodsRepository,
            IGoodsInfoRepository goodsInfoRepository,
            ILogger<ShopPointsMallAppService> logger
            )
        {
            _sitesRepository = sitesRepository;
            _channelRepository = channelRepository;
            _pointsMallActivityRepository = pointsMallActivityRepository;
            _pointsMallActivityGoodsRepository = pointsMallActivityGoodsRepository;
            _goodsCategoriesRepository = goodsCategoriesRepository;
            _goodsSkuRepository = goodsSkuRepository;
            _goodsRepository = goodsRepository;
            _goodsInfoRepository = goodsInfoRepository;
            _logger = logger;
        }
        #region 积分商城

        /// <summary>
        /// 获取积分商品列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork, RemoteService(false)]
        public async Task<PagedResultDto<GetPointsMallGoodsPageResponseDto>> GetPointsMallGoodsPageAsync(GetPointsMallGoodsPageRequestDto input)
        {
            // Created first so that the early returns and the catch path hand back a default
            // result with no items and a zero total.
            var result = new PagedResultDto<GetPointsMallGoodsPageResponseDto>();
            try
            {
                // The site and channel are only checked for existence; later filters use
                // input.SiteCode and input.ChannelCode directly.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                if (site == null)
                {
                    return result;
                }
                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode);
                if (channel == null)
                {
                    return result;
                }
                var page = new PagedAndSortedResultRequestDto() { MaxResultCount = input.PageSize, SkipCount = input.GetSkipCount() };
                var list = new List<GetPointsMallGoodsPageResponseDto>();
                var count = 0;
                // An activity counts only if it is Released and the current time lies within
                // StartTime..EndTime, both ends inclusive; with none, the result keeps no items
                // and a zero total.
                var shopPointsMallActivity = await _pointsMallActivityRepository.GetListAsync(x => x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now && x.Status == Status.Released);
                if (shopPointsMallActivity.Count > 0)
                {
                    // The ids are held in a list so the later Contains filters can match activity
                    // goods against every running activity at once.
                    var shopPointsMallActivityIds = shopPointsMallActivity.Select(x => x.Id).ToList();

                    var shopPointsMallActivityGoodsQuery = await _pointsMallActivityGoodsRepository.GetQueryableAsync();
                    // This query is deferred; rows with RemainderCount of zero or less are
                    // dropped, so sold-out goods never appear in the list.
                    var shopPointsMallActivityGoodsList = shopPointsMallActivityGoodsQuery.Where(x => shopPointsMallActivityIds.Contains(x.ActivityId) && x.RemainderCount > 0);
                    // The filtered rows are loaded only to test whether any exist; when none do,
                    // list and count stay empty and zero.
                    if (shopPointsMallActivityGoodsList.Where(x => shopPointsMallActivityIds.Contains(x.ActivityId) && x.RemainderCount > 0).ToList().Count > 0)
                    {
                        var goodsId = new List<Guid>();
                        // With a non-empty CategoryId only goods in that category under the
                        // channel qualify, otherwise any goods with a category row in the channel;
                        // goods with no such row never appear. A goods in several categories adds
                        // its id more than once, but Contains treats it as one match, so rows are
                        // not duplicated.
                        if (input.CategoryId != null && input.CategoryId != Guid.Empty)
                        {
                            var goodsCategories = await _goodsCategoriesRepository.GetListAsync(x => x.CategoryId == input.CategoryId && x.ChannelCode == input.ChannelCode);
                            if (goodsCategories.Count > 0) goodsId.AddRange(goodsCategories.Select(x => x.GoodsId));
                        }
                        else
                        {
                            var goodsCategories = await _goodsCategoriesRepository.GetListAsync(x => x.ChannelCode == input.ChannelCode);
                            if (goodsCategories.Count > 0) goodsId.AddRange(goodsCategories.Select(x => x.GoodsId));
                        }

                        var shopGoodsSkuQuery = await _goodsSkuRepository.GetQueryableAsync();
                        // An inner join on SkuId, so activity goods whose SKU row is missing drop
                        // out of both the count and the page.
                        var skuQuery = from activityGoods in shopPointsMallActivityGoodsList
                                       join shopGoodsSku in shopGoodsSkuQuery on activityGoods.SkuId equals shopGoodsSku.Id
                                       select new { ActivityGoods = activityGoods, ShopGoodsSku = shopGoodsSku };
                        // Counts every match before paging, so TotalCount covers all pages. The
                        // keyword may match the goods name, SKU title or specifications. The
                        // points range is inclusive and applies only when both bounds are set:
                        // StartPoints 100 and EndPoints 500 keep items costing 100 or 500 points,
                        // while StartPoints 100 alone adds no points filter.
                        var shopGoodsSkuListCount = skuQuery
                        .Where(x => goodsId.Contains(x.ShopGoodsSku.GoodsId))
                        .Where(x => x.ShopGoodsSku.SiteCode == input.SiteCode)
                        .Where(x => x.ShopGoodsSku.ChannelCode == input.ChannelCode)
                        .WhereIf(!string.IsNullOrEmpty(input.Keyword),
                            x => x.ActivityGoods.GoodsName.Contains(input.Keyword) ||
                                 x.ShopGoodsSku.Title.Contains(input.Keyword) ||
                                 x.ShopGoodsSku.Specifications.Contains(input.Keyword))
                        .WhereIf(input.StartPoints.HasValue && input.EndPoints.HasValue,
                            x => (int?)x.ActivityGoods.Points >= input.StartPoints &&
                                 (int?)x.ActivityGoods.Points <= input.EndPoints)
                        .Count();
                        // Repeats the count's filters and must stay in step with them, or
                        // TotalCount will not match the pages. Ordering by activity goods Id gives
                        // a stable order before PageBy skips and takes. ExchangeCount is released
                        // minus remaining stock: 50 released with 12 left shows 38 exchanged.
                        var shopGoodsSkuList = skuQuery.Where(x => goodsId.Contains(x.ShopGoodsSku.GoodsId))
                        .Where(x => x.ShopGoodsSku.SiteCode == input.SiteCode)
                        .Where(x => x.ShopGoodsSku.ChannelCode == input.ChannelCode)
                        .WhereIf(!string.IsNullOrEmpty(input.Keyword),
                            x => x.ActivityGoods.GoodsName.Contains(input.Keyword) ||
                                 x.ShopGoodsSku.Title.Contains(input.Keyword) ||
                                 x.ShopGoodsSku.Specifications.Contains(input.Keyword))
                        .WhereIf(input.StartPoints.HasValue && input.EndPoints.HasValue,
                            x => (int?)x.ActivityGoods.Points >= input.StartPoints &&
                                 (int?)x.ActivityGoods.Points <= input.EndPoints)
                        .OrderBy(x => x.ActivityGoods.Id)
                        .PageBy(page).Select(x => new GetPointsMallGoodsPageResponseDto()
                        {
                            ActivityId = x.ActivityGoods.ActivityId,
                            ActivityGoodsId = x.ActivityGoods.Id,

                            GoodsId = x.ActivityGoods.GoodsId,
                            GoodsName = x.ActivityGoods.GoodsName,
                            ExchangeCount = x.ActivityGoods.ReleaseCount - x.ActivityGoods.RemainderCount,
                            Money = x.ActivityGoods.Money,
                            Points = x.ActivityGoods.Points,

                            SkuId = x.ShopGoodsSku.Id,
                            SkuName = x.ShopGoodsSku.Name,
                            SkuThumb = x.ShopGoodsSku.Thumb,
                            SkuTitle = x.ShopGoodsSku.Title,
                            Specifications = x.ShopGoodsSku.Specifications,

                        }).ToList();

                        // Count and items are set together, and only once matches exist.
                        count = shopGoodsSkuListCount;
                        list = shopGoodsSkuList;
                    }


                }

                // Also reached with no running activity or no goods in stock, giving an empty list
                // and zero total.
                result.Items = list;
                result.TotalCount = count;
            }
            catch (Exception e)
            {
                // The error is logged and the result comes back as it stood; items and total are
                // set only after both queries succeed, so a failure leaves the default result.
                _logger.LogError(e, "查询积分商品列表异常！");
            }

            return result;
        }
        /// <summary>
        /// Returns the detail of one activity goods item. Unlike the list, it does not check stock,
        /// activity status or time before answering.
        /// </summary>
        [UnitOfWork, RemoteService(false)]
        public async Task<GetPointsMallGoodsResponseDto> GetPointsMallGoodsAsync(GetPointsMallGoodsRequestDto input)
        {
            // Only this object is returned; the work goes into result and is copied here at the
            // end, so an exception midway returns this blank DTO, not a partly filled one.
            var response = new GetPointsMallGoodsResponseDto();
            try
            {

                var result = new GetPointsMallGoodsResponseDto();

                // Both ids must match, so a goods id paired with the wrong activity finds nothing
                // and every section of the result stays null.
                var activityGoods = await _pointsMallActivityGoodsRepository.GetListAsync(x => x.ActivityId == input.ActivityId && x.Id == input.ActivityGoodsId);
                var shopPointsMallActivityGoods = activityGoods.FirstOrDefault();
                if (shopPointsMallActivityGoods != null)
                {
                    result.PointsMallActivityGoods = new QuaviNia.XTime.Shop.Shop.Dto.PointsMall.PointsMallActivityGoods()
                    {
                        ActivityId = shopPointsMallActivityGoods.ActivityId,
                        ActivityGoodsId = shopPointsMallActivityGoods.Id,

                        Money = shopPointsMallActivityGoods.Money,
                        Points = shopPointsMallActivityGoods.Points,
                        ReleaseCount = shopPointsMallActivityGoods.ReleaseCount,
                        RemainderCount = shopPointsMallActivityGoods.RemainderCount,
                    };
                    // The activity supplies the name, the limit count and the direct-buy flag, and
                    // its times and status set ActivityType.
                    var shopPointsMallActivitys = await _pointsMallActivityRepository.GetListAsync(x => x.Id == shopPointsMallActivityGoods.ActivityId);
                    var shopPointsMallActivity = shopPointsMallActivitys.FirstOrDefault();
                    if (shopPointsMallActivity != null)
                    {
                        result.PointsMallActivityGoods.Name = shopPointsMallActivity.Name;
                        result.PointsMallActivityGoods.LimitCount = shopPointsMallActivity.LimitCount;
                        result.PointsMallActivityGoods.IsDirectBuy = shopPointsMallActivity.IsDirectBuy;
                        // Released and running now gives Ongoing, Released and not yet begun gives
                        // NotStarted, and Released and already ended gives Expired; status Actived
                        // gives End. Any other status, or a Released activity whose times fit none
                        // of these, such as a start after now with an end before now, keeps the
                        // default ActivityType.
                        if (shopPointsMallActivity.StartTime <= DateTime.Now && shopPointsMallActivity.EndTime >= DateTime.Now && shopPointsMallActivity.Status == Status.Released)
                            result.PointsMallActivityGoods.ActivityType = ProbabilityGamesType.Ongoing;
                        else if (shopPointsMallActivity.StartTime > DateTime.Now && shopPointsMallActivity.EndTime > DateTime.Now && shopPointsMallActivity.Status == Status.Released)
                            result.PointsMallActivityGoods.ActivityType = ProbabilityGamesType.NotStarted;
                        else if (shopPointsMallActivity.StartTime < DateTime.Now && shopPointsMallActivity.EndTime < DateTime.Now && shopPointsMallActivity.Status == Status.Released)
                            result.PointsMallActivityGoods.ActivityType = ProbabilityGamesType.Expired;
                        else if (shopPointsMallActivity.Status == Status.Actived)
                            result.PointsMallActivityGoods.ActivityType = ProbabilityGamesType.End;
                    }

                    // The SKU must match both the goods id and the SKU id stored on the activity
                    // goods row.
                    var shopGoodsSkus = await _goodsSkuRepository.GetListAsync(x => x.GoodsId == shopPointsMallActivityGoods.GoodsId && x.Id == shopPointsMallActivityGoods.SkuId);
                    var shopGoodsSku = shopGoodsSkus.FirstOrDefault();
                    if (shopGoodsSku != null)
                    {
                        result.PointsMallGoodSku = new PointsMallGoodSku()
                        {
                            Id = shopGoodsSku.Id,
                            Name = shopGoodsSku.Name,
                            Images = shopGoodsSku.Images,
                            MarketPrice = shopGoodsSku.MarketPrice,
                            Price = shopGoodsSku.Price,
                            Specifications = shopGoodsSku.Specifications,
                            Thumb = shopGoodsSku.Thumb,
                            Title = shopGoodsSku.Title,
                        };
                    }

                    // The goods row supplies the name, synopses, type, buy limits and video. Its
                    // Thumb is a comma-separated string turned into a list, so "a.jpg,b.jpg" gives
                    // two entries.
                    var shopGoodsS = await _goodsRepository.GetListAsync(x => x.Id == shopPointsMallActivityGoods.GoodsId);
                    var shopGoods = shopGoodsS.FirstOrDefault();
                    if (shopGoods != null)
                    {
                        result.PointsMallGoods = new PointsMallGoods()
                        {
                            Id = shopGoods.Id,
                            Name = shopGoods.Name,
                            ShareSynopsis = shopGoods.ShareSynopsis,
                            Synopsis = shopGoods.Synopsis,
                            Type = shopGoods.Type,
                            Thumb = shopGoods.Thumb.Split(",").ToList(),

                            MaxBuy = shopGoods.MaxBuy,
                            MinBuy = shopGoods.MinBuy,

                            VideoUrl = shopGoods.VideoUrl,
                        };
                        // Only the first goods info row for the goods is used, mapped to its DTO
                        // by the configured object mapper; when none exists, Info stays unset.
                        var goodsInfos = await _goodsInfoRepository.GetListAsync(x => x.GoodsId == shopGoods.Id);
                        var goodsInfo = goodsInfos.FirstOrDefault();
                        if (goodsInfo != null)
                        {
                            result.PointsMallGoods.Info = ObjectMapper.Map<GoodsInfo, GoodsInfoDto>(goodsInfo);
                        }
                    }
                }

                response = result;
            }
            catch (Exception e)
            {
                // Any exception while building the detail is logged, and the blank response
                // created at the start is returned.
                _logger.LogError(e, "Sku获取积分商品信息异常！");
            }
            return response;
        }
        #endregion
    }
}
