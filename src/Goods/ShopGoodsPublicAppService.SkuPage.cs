/*
 * Builds one page of sellable SKUs for a storefront site and channel, each paired with its goods
 * record and enriched with member-card prices and promotion details. PageAsync checks the site and
 * channel codes and collects the goods ids linked to the channel, optionally for one category. It
 * then composes a single IQueryable join of goods and SKUs, narrowed by keyword, type,
 * recommendation flag, coupon scope, a chosen promotion and a promotion type, and ordered by the
 * requested sort. The total is counted before paging, and promotion data is fetched once for the
 * loaded page. Sold quantities are summed per SKU from order goods to compute a sales progress
 * ratio, and any exception is logged and rethrown.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using Volo.Abp.Domain.Repositories;
using QuaviNia.XTime.Shop.Enum;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Coupon;
using Volo.Abp.Domain.Entities;
using Microsoft.AspNetCore.Authorization;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using Volo.Abp.Guids;
using QuaviNia.XTime.Shop.Marketing;

namespace QuaviNia.XTime.Shop.Goods;

public partial class ShopGoodsPublicAppService : ApplicationService, IShopGoodsPublicAppService
{
    /// <summary>
    /// 分页获取商品Sku列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<PagedResultDto<GoodSkuPageResponseDto>> PageAsync(GoodSkuPageRequestDto input)
    {
       
            // Starts empty so that the early returns for an unknown site or channel hand back a
            // result without items rather than null; it is replaced only after the whole query has
            // run.
            PagedResultDto<GoodSkuPageResponseDto> result = new PagedResultDto<GoodSkuPageResponseDto>();
            try
            {
                //判断站点和渠道号是否合法
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
                // An unknown site code ends the call here with the empty result, before any goods
                // or SKU query is built.
                if (site == null)
                {
                    return result;
                }

                // The channel is matched on its code alone; nothing here ties it to the site found
                // above.
                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
                if (channel == null)
                {
                    return result;
                }

                // Carries only the page size and the skip count taken from the request; it is used
                // by PageBy after counting, and no sorting text is set on it.
                var skipCount = new PagedAndSortedResultRequestDto { MaxResultCount = input.PageSize, SkipCount = input.GetSkipCount() };

                //根据分类筛选商品
                List<Guid> goodsId = new List<Guid>();

                // 查询商品分类中间表
                if (input.CategoryId != Guid.Empty)
                {
                    // With a category, only goods linked to that category in this channel are
                    // collected; a goods id may appear more than once, which is harmless because
                    // the list is only used with Contains.
                    var gcListTemp = await _goodsCategoriesRepository.GetListAsync(x =>
                        x.CategoryId == input.CategoryId && x.ChannelCode == input.ChannelCode).ConfigureAwait(false);
                    // If no links are found, goodsId stays empty and the Contains filter below
                    // removes every row, so the page is empty with a total of 0.
                    if (gcListTemp.Count > 0)
                        goodsId.AddRange(gcListTemp.Select(x => x.GoodsId));
                }
                else
                {
                    // Without a category, every goods id linked to any category in the channel is
                    // collected, so goods with no category link never appear.
                    var gcListTemp = await _goodsCategoriesRepository
                        .GetListAsync(x => x.ChannelCode == input.ChannelCode).ConfigureAwait(false);
                    if (gcListTemp.Count > 0)
                        goodsId.AddRange(gcListTemp.Select(x => x.GoodsId));
                }

                //获取默认选择商品SKU
                var goodQueryable = await _goodsRepository.GetQueryableAsync().ConfigureAwait(false);
                // Both queryables stay unexecuted; the database is queried only at Count and
                // PageBy below.
                var skuQueryable = await _goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);
                // Inner join, so each row is one SKU paired with its goods and goods without SKUs
                // drop out. Goods and SKU must both have status value 1 in the requested site and
                // channel. The keyword may match the goods name, SKU title or specifications, and
                // the type and recommendation filters apply only when supplied.
                var query = goodQueryable.Join(skuQueryable, Goods => Goods.Id, GoodsSku => GoodsSku.GoodsId,
                        (Goods, GoodsSku) => new
                        {
                            Goods,
                            GoodsSku
                        })
                    .Where(x => goodsId.Contains(x.Goods.Id) && x.Goods.SiteCode == input.SiteCode &&
                                x.Goods.ChannelCode == input.ChannelCode && (int)x.Goods.Status == 1 &&
                                (int)x.GoodsSku.Status == 1)
                    .WhereIf(!string.IsNullOrEmpty(input.Keyword), x =>
                        x.Goods.Name.Contains(input.Keyword) ||
                        x.GoodsSku.Title.Contains(input.Keyword) ||
                        x.GoodsSku.Specifications.Contains(input.Keyword)
                    )
                    .WhereIf(input.Type.HasValue, x =>
                        x.Goods.Type == input.Type
                    )
                    .WhereIf(input.IsRecommend.HasValue, x => (bool?)x.Goods.IsRecommend == input.IsRecommend);
                //默认排序
                switch (input.SortType)
                {
                    // Other sort types order by SKU id, so that pages do not repeat or skip goods.
                    case GoodsSortType.Sort:
                        // Ordering is set before the coupon and promotion filters; Where clauses
                        // added afterwards keep this order in the final query.
                        query = query.OrderBy(x => x.GoodsSku.Sort);
                        break;
                    case GoodsSortType.DescSalesValue:
                        query = query.OrderByDescending(x => x.GoodsSku.SalesVolume);
                        break;
                    case GoodsSortType.PriceAsc:
                        query = query.OrderBy(x => x.GoodsSku.Price);
                        break;
                    case GoodsSortType.PriceDesc:
                        query = query.OrderByDescending(x => x.GoodsSku.Price);
                        break;
                    default:
                        query = query.OrderBy(x => x.GoodsSku.Id);
                        break;
                }

                //优惠券商品筛选
                if (input.CouponsId != Guid.Empty)
                {
                    // The coupon is looked up by id; an unknown coupon id adds no coupon filter at
                    // all.
                    var couponsModel = (await _couponsRepository.GetListAsync(x => x.Id == input.CouponsId).ConfigureAwait(false))
                        .FirstOrDefault();
                    if (couponsModel != null)
                    {
                        switch (couponsModel.ShopGoodsCouponsType)
                        {
                            // A coupon for all goods leaves the query unchanged.
                            case ShopGoodsCouponsType.All:
                                break;
                            case ShopGoodsCouponsType.Part:
                                // Part keeps only the SKUs listed for the coupon; if the coupon
                                // lists none, no filter is added and every SKU stays.
                                var partList =
                                    await _couponsGoodsRepository.GetListAsync(x => x.CouponsId == input.CouponsId).ConfigureAwait(false);
                                if (partList.Count > 0)
                                {
                                    var skuIds = partList.Select(x => x.SkuId).ToList();
                                    if (skuIds.Count > 0)
                                        query = query.Where(x => skuIds.Contains(x.GoodsSku.Id));
                                }

                                break;
                            case ShopGoodsCouponsType.ExceptPart:
                                // ExceptPart removes the listed SKUs; with no listed SKUs nothing
                                // is removed.
                                var exceptList =
                                    await _couponsGoodsRepository.GetListAsync(x => x.CouponsId == input.CouponsId).ConfigureAwait(false);
                                if (exceptList.Count > 0)
                                {
                                    var skuIds = exceptList.Select(x => x.SkuId).ToList();
                                    if (skuIds.Count > 0)
                                        query = query.Where(x => !skuIds.Contains(x.GoodsSku.Id));
                                }

                                break;
                        }
                    }
                }

                //营销活动筛选
                Marketing.Marketing marketingModel = null;
                // The chosen promotion must have status value 1, but its start and end times are
                // not checked, unlike the promotion-type filter below. The model found here also
                // decides each row's promotion info later.
                if (input.MarketingId != Guid.Empty)
                {
                    marketingModel = (await _marketingRepository.GetQueryableAsync().ConfigureAwait(false))
                        .Where(x => (int)x.Status == 1 && x.Id == input.MarketingId).FirstOrDefault();

                    // Only a promotion for selected goods narrows the query, to its participating
                    // goods with good type value 1. If it lists none, the query is left as it is,
                    // as it is for a promotion covering all goods.
                    if (marketingModel != null && marketingModel.GoodsJoinType !=
                        ShopMarketingGoodsJoinType.ShopGoodsAll)
                    {
                        var activityGoods =
                            await _marketingActivityGoodsRepository.GetListAsync(x =>
                                x.MarketingId == marketingModel.Id && (int)x.GoodType == 1).ConfigureAwait(false);
                        if (activityGoods.Any())
                        {
                            var skuIds = activityGoods.Select(x => x.SkuId).ToList();
                            query = query.Where(x => skuIds.Contains(x.GoodsSku.Id));
                        }
                    }
                }

                if (input.MarketingType.HasValue)
                {
                    //添加适用于优惠卷活动商品不受活动范围选择限制的筛选条件
                    var skuIdsJoin = new List<Guid>();
                    // Stays 0 when no running promotion of the requested type exists, which leaves
                    // skuIdsJoin empty.
                    var allGoodsCount = 0;
                    //筛选正在进行活动中的活动，并取前端筛选的活动类型
                    var marketingList = (await _marketingRepository.GetQueryableAsync().ConfigureAwait(false))
                        .Where(x => (int)x.Status == 1 && x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now &&
                                    x.Type == input.MarketingType)
                        .ToList();
                    if (marketingList.Count > 0)
                    {
                        // One running promotion of this type that covers all goods is enough to
                        // skip the SKU filter. Example: a ShopGoodsAll promotion and a partial one
                        // give a count of 1, so no filter is added.
                        allGoodsCount = marketingList.Where(x => x.GoodsJoinType == ShopMarketingGoodsJoinType.ShopGoodsAll)
                            .Count();
                        if (allGoodsCount <= 0)
                        {
                            var marketingIds = marketingList.Select(x => x.Id).ToList();
                            // Participating SKUs of all matching promotions are merged into one
                            // list, again only good type value 1.
                            var canSkuList =
                                await _marketingActivityGoodsRepository.GetListAsync(x =>
                                    marketingIds.Contains(x.MarketingId) && (int)x.GoodType == 1).ConfigureAwait(false);
                            if (canSkuList.Any())
                            {
                                skuIdsJoin = canSkuList.Select(x => x.SkuId).ToList();
                            }
                        }
                    }

                    // When a promotion type is requested, only SKUs listed as participating goods
                    // of a running promotion of that type remain. If no such promotion is running,
                    // the page comes back empty; if any of them covers all goods, every SKU stays.
                    if (allGoodsCount <= 0)
                        query = query.Where(x => skuIdsJoin.Contains(x.GoodsSku.Id));
                }


                //分页获取商品信息
                var orderGoodsQueryable = await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false);
                // Count runs on the fully filtered query before paging, so TotalCount is the
                // number of matching SKU rows across all pages.
                var count = query.Count();
                var result1 = new List<GoodSkuPageResponseDto>();
                // PageBy skips and takes according to the request; this is the only place rows are
                // loaded.
                var list = query.PageBy(skipCount).ToList();
                if (list.Count > 0)
                {
                    // Promotion entries for this page's SKUs, filled only when no single promotion
                    // was chosen.
                    var marketingInfoList = new List<MarketingInfo>();
                    // Participating goods of the chosen promotion; stays empty when none was
                    // chosen, none was found, or it covers all goods.
                    var canSkuList = new List<MarketingActivityGoods>();
                    // A chosen partial promotion needs only its own participating goods; in every
                    // other case running promotions are looked up for the SKUs on this page.
                    if (marketingModel != null && marketingModel.GoodsJoinType != ShopMarketingGoodsJoinType.ShopGoodsAll)
                    {
                        //获取可参与当前活动商品信息
                        var canSkuList1 = (await _marketingActivityGoodsRepository.GetListAsync(x =>
                            x.MarketingId == marketingModel.Id && (int)x.GoodType == 1).ConfigureAwait(false));
                        if (canSkuList1.Count > 0)
                        {
                            canSkuList = canSkuList1;
                        }
                    }
                    else
                    {
                        //获取最新活动信息
                        var skuIds = list.Select(x => x.GoodsSku.Id).ToList();
                        // A running promotion has status value 1 and a start and end time that
                        // enclose the current local time; the participating goods query is then
                        // limited to this page's SKU ids.
                        var newMarketingList = await _marketingRepository.GetListAsync(x =>
                            (int)x.Status == 1 && DateTime.Now >= x.StartTime && DateTime.Now <= x.EndTime).ConfigureAwait(false);
                        if (newMarketingList.Count > 0)
                        {
                            var marketingIds = newMarketingList.Select(x => x.Id).ToList();
                            var canSkuList1 = await _marketingActivityGoodsRepository.GetListAsync(x =>
                                marketingIds.Contains(x.MarketingId) && (int)x.GoodType == 1 && skuIds.Contains(x.SkuId)).ConfigureAwait(false);
                            if (canSkuList1.Count > 0)
                            {
                                foreach (var item in canSkuList1)
                                {
                                    // Only promotions for selected goods produce an entry, so a
                                    // promotion covering all goods is skipped. A SKU in several
                                    // such promotions gets several entries, and the first one in
                                    // list order is used below.
                                    var marketingInfo = newMarketingList
                                        .Where(x => x.Id == item.MarketingId && x.GoodsJoinType == ShopMarketingGoodsJoinType.ShopGoodsPart)
                                        .FirstOrDefault();
                                    if (marketingInfo == null) continue;
                                    MarketingInfo ef = new MarketingInfo()
                                    {
                                        MarketingId = marketingInfo.Id,
                                        MarketingTag = marketingInfo.Tag,
                                        Title = marketingInfo.Title,
                                        MarketingEndTime = marketingInfo.EndTime,
                                        MarketingStartTime = marketingInfo.StartTime,
                                        MarketingType = marketingInfo.Type,
                                        Config = marketingInfo.Config,
                                        MarketingGoodsId = item.GoodsId,
                                        MarketingGoodsSkuId = item.SkuId,
                                        Discount = item.Discount,
                                        PresentPrice = item.PresentPrice,
                                        DiscountType = item.DiscountType,
                                        Stock = item.Stock,
                                        GoodType = item.GoodType
                                    };
                                    marketingInfoList.Add(ef);
                                }
                            }
                        }
                    }

                    //获取会员卡信息
                    var equityCardModels = await _equityCardsRepository.GetListAsync(false).ConfigureAwait(false);
                    // Each loaded row becomes one DTO; Id is the goods id, so several rows with
                    // different SkuId can share it.
                    foreach (var item in list)
                    {
                        //初始化数据
                        var itemDto = new GoodSkuPageResponseDto
                        {
                            Id = item.Goods.Id,
                            Name = item.Goods.Name,
                            Synopsis = item.Goods.Synopsis,
                            Type = item.Goods.Type,
                            MarketPrice = item.Goods.MarketPrice,
                            Price = item.Goods.Price,
                            Thumb = item.Goods.Thumb,
                            SalesVolume = item.Goods.SalesVolume,
                        };
                        //商品sku信息
                        itemDto.ShopGoodsSkuInfo = new ShopGoodsSkuDto()
                        {
                            SkuId = item.GoodsSku.Id,
                            Thumb = item.GoodsSku.Thumb,
                            Price = item.GoodsSku.Price,
                            Name = item.GoodsSku.Name,
                            Title = item.GoodsSku.Title,
                            Specifications = item.GoodsSku.Specifications,
                            Stock = item.GoodsSku.Stock,
                            SalesVolume = item.GoodsSku.SalesVolume,
                            MarketPrice = item.GoodsSku.MarketPrice
                        };
                        //判断和处理会员卡价格
                        if (!string.IsNullOrEmpty(item.GoodsSku.EquityCardPrice))
                        {
                            // EquityCardPrice holds a JSON array of card prices; an entry whose Id
                            // matches a loaded card takes that card's name, synopsis and price as
                            // ActivationPrice, and other entries keep only what the JSON held.
                            var equityCardList =
                                JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(item.GoodsSku.EquityCardPrice);
                            if (equityCardList.Count > 0)
                            {
                                foreach (var equityCard in equityCardList)
                                {
                                    var equityCardModel = equityCardModels
                                        .Where(x => x.Id == equityCard.Id)
                                        .FirstOrDefault();
                                    if (equityCardModel != null)
                                    {
                                        equityCard.Name = equityCardModel.Name;
                                        equityCard.Synopsis = equityCardModel.Synopsis;
                                        equityCard.ActivationPrice = equityCardModel.Price;
                                    }
                                }
                            }

                            //赋值重新封装后的会员卡各级价格
                            itemDto.ShopGoodsSkuInfo.EquityCardPrice = equityCardList;
                        }

                        //处理活动信息
                        if (input.MarketingId != null && input.MarketingId != Guid.Empty &&
                            marketingModel != null)
                        {
                            //判断是否是【规定活动可参与商品】还剩多少库存
                            itemDto.MarketingInfo = new MarketingInfo()
                            {
                                MarketingId = marketingModel.Id,
                                MarketingTag = marketingModel.Tag,
                                MarketingEndTime = marketingModel.EndTime,
                                MarketingStartTime = marketingModel.StartTime,
                                MarketingType = marketingModel.Type,
                                Config = marketingModel.Config
                            };
                            // With no participating goods list, as for a promotion covering all
                            // goods, the row keeps only the promotion header, with no progress,
                            // discount or present price.
                            if (canSkuList.Count > 0)
                            {
                                var skuModel = canSkuList.Where(x => x.SkuId == item.GoodsSku.Id).FirstOrDefault();
                                if (skuModel != null)
                                {
                                    // Ordered quantity of this SKU under this promotion, leaving
                                    // out order status values 1 and 2; Sum runs one query per row
                                    // on the page.
                                    var gm = orderGoodsQueryable.Where(x =>
                                        x.SKUId == item.GoodsSku.Id && x.MarketingId == marketingModel.Id
                                        && ((int)x.OrderStatus != 1 && (int)x.OrderStatus != 2));
                                    var count1 = gm.Sum(x => x.Count);
                                    //如果是限时抢购 预约购买  规格库存就按照活动库存来
                                    if (marketingModel.Type == ShopMarketingType.FlashSale ||
                                        (marketingModel.Type == ShopMarketingType.CompletedGoods &&
                                         skuModel.GoodType == ShopMarketingGoodType.Reservation))
                                    {
                                        // Progress is sold divided by sold plus remaining stock,
                                        // rounded to two places. Example: 30 sold and 70 left give
                                        // 30 / 100 = 0.30. Math.Max keeps the divisor at least 1,
                                        // so 0 sold and 0 left give 0.
                                        itemDto.MarketingInfo.Progress =
                                            Math.Round((decimal)count1 / Math.Max(count1 + skuModel.Stock, 1), 2);
                                    }
                                    else
                                    {
                                        // Here the remaining stock is the SKU's own; for example 5
                                        // sold with SKU stock 15 gives 5 / 20 = 0.25.
                                        itemDto.MarketingInfo.Progress =
                                            Math.Round((decimal)count1 / Math.Max(count1 + item.GoodsSku.Stock, 1), 2);
                                    }

                                    // Goods, SKU, discount and present price come from the
                                    // participating goods entry, since the header above is built
                                    // from the promotion alone.
                                    itemDto.MarketingInfo.MarketingGoodsId = skuModel.GoodsId;
                                    itemDto.MarketingInfo.MarketingGoodsSkuId = skuModel.SkuId;
                                    itemDto.MarketingInfo.Discount = skuModel.Discount;
                                    itemDto.MarketingInfo.PresentPrice = skuModel.PresentPrice;
                                    itemDto.MarketingInfo.DiscountType = skuModel.DiscountType;
                                }
                            }
                        }
                        else
                        {
                            // Without a chosen promotion, a SKU that no running partial promotion
                            // lists gets no promotion info at all.
                            if (marketingInfoList.Count > 0)
                            {
                                //判断是否是【规定活动可参与商品】还剩多少库存
                                var marketingInfo = marketingInfoList
                                    .Where(x => x.MarketingGoodsSkuId == item.GoodsSku.Id)
                                    .FirstOrDefault();
                                if (marketingInfo != null)
                                {
                                    // The entry built earlier already carries discount, present
                                    // price, stock and good type, so only Progress is added here.
                                    itemDto.MarketingInfo = marketingInfo;
                                    var gm = orderGoodsQueryable.Where(x =>
                                        x.SKUId == item.GoodsSku.Id && x.MarketingId == marketingInfo.MarketingId
                                                                    && ((int)x.OrderStatus != 1 && (int)x.OrderStatus != 2));
                                    var count1 = gm.Sum(x => x.Count);
                                    //如果是限时抢购 预约购买  规格库存就按照活动库存来
                                    if (marketingInfo.MarketingType == ShopMarketingType.FlashSale ||
                                        (marketingInfo.MarketingType == ShopMarketingType.CompletedGoods &&
                                         marketingInfo.GoodType == ShopMarketingGoodType.Reservation))
                                    {
                                        // Same rule as for a chosen promotion, with the remaining
                                        // stock taken from the entry's Stock, copied from its
                                        // participating goods record.
                                        itemDto.MarketingInfo.Progress =
                                            Math.Round((decimal)count1 / Math.Max(count1 + marketingInfo.Stock, 1), 2);
                                    }
                                    else
                                    {
                                        itemDto.MarketingInfo.Progress =
                                            Math.Round((decimal)count1 / Math.Max(count1 + item.GoodsSku.Stock, 1), 2);
                                    }
                                }
                            }
                        }

                        result1.Add(itemDto);
                    }
                }

                // TotalCount is the pre-paging count, while the items are only this page's DTOs.
                result = new PagedResultDto<GoodSkuPageResponseDto>(count, result1);
            }
            catch (Exception e)
            {
                // The full exception text is logged and the same exception is rethrown, so callers
                // still see the failure.
                _logger.LogError($"分页获取商品Sku列表异常：{e.ToString()}");
                throw;
            }

            return result;
     

    }
}
