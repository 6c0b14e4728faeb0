/*
 * Serves goods data to shop front ends in two forms: a paged list of goods paired with chosen
 * SKUs, and full goods details looked up by goods id, by SKU id or by SKU code. The detail methods
 * load a goods row only when its status equals SoldOutStatus.In. They then fill DTOs from the SKU,
 * info and equity card repositories. Equity card price JSON stored on goods and SKUs is
 * deserialized, and each entry is completed from the equity card table. Marketing badges come from
 * two private helpers. Each helper picks one active activity linked to the goods and turns it into
 * at most one MarketingInfoDto, and callers attach that list only when it is non-empty.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Goods.Public;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Volo.Abp.Domain.Repositories;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Coupon;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using System.Linq.Expressions;
using QuaviNia.XTime.Order.Public.Dto;
using QuaviNia.XTime.Shop.Marketing.Enum;
using QuaviNia.XTime.Shop.Order;
using Volo.Abp;
using QuaviNia.XTime.Shop.Goods.Public.Dto.Request;
using QuaviNia.XTime.ShopGoods.Enum;
using Microsoft.Extensions.DependencyInjection;

using QuaviNia.XTime.Common;


namespace QuaviNia.XTime.Shop.Goods
{
    /// <summary>
    /// 商品
    /// </summary>
    public partial class ShopGoodsPublicAppService : ApplicationService, IShopGoodsPublicAppService
    {
        /// <summary>
        /// The channel and site repositories are used only to fill in the site id from a channel
        /// when a page request gives a channel but no site.
        /// </summary>
        private readonly QuaviNia.XTime.Site.Site.IChannelsRepository _channelRepository;
        private readonly QuaviNia.XTime.Site.Site.ISitesRepository _sitesRepository;
        private readonly IGoodsRepository _goodsRepository;
        private readonly IGoodsCategoriesRepository _goodsCategoriesRepository;
        private readonly IGoodsInfoRepository _goodsInfoRepository;
        private readonly IGoodsSkuRepository _goodsSkuRepository;
        /// <summary>
        /// Queried once per equity card entry found in stored price JSON, to copy the card's
        /// current name, synopsis and price into the response.
        /// </summary>
        private readonly IEquityCardsRepository _equityCardsRepository;
        private readonly ICouponsRepository _couponsRepository;
        private readonly ICouponsGoodsRepository _couponsGoodsRepository;
        private readonly IMarketingRepository _marketingRepository;
        /// <summary>
        /// Link rows between marketing activities and goods or SKUs. The helpers read the first
        /// link for a goods id, while the page method matches links by SKU id.
        /// </summary>
        private readonly IMarketingActivityGoodsRepository _marketingActivityGoodsRepository;
        /// <summary>
        /// Order line rows, read only to decide whether a goods has any order lines, for the
        /// new-user gift case.
        /// </summary>
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly ILogger<ShopGoodsPublicAppService> _logger;
        private readonly IOrderGoodsReviewsRepository _orderGoodsReviewsRepository;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="channelRepository"></param>
        /// <param name="sitesRepository"></param>
        /// <param name="goodsRepository"></param>
        /// <param name="goodsCategoriesRepository"></param>
        /// <param name="goodsInfoRepository"></param>
        /// <param name="goodsSkuRepository"></param>
        /// <param name="equityCardsRepository"></param>
        /// <param name="couponsRepository"></param>
        /// <param name="couponsGoodsRepository"></param>
        /// <param name="marketingRepository"></param>
        /// <param name="marketingActivityGoodsRepository"></param>
        /// <param name="orderGoodsRepository"></param>
        /// <param name="logger"></param>
        /// <param name="orderGoodsReviewsRepository"></param>
        public ShopGoodsPublicAppService(
            QuaviNia.XTime.Site.Site.IChannelsRepository channelRepository,
            QuaviNia.XTime.Site.Site.ISitesRepository sitesRepository,
            IGoodsRepository goodsRepository,
            IGoodsCategoriesRepository goodsCategoriesRepository,
            IGoodsInfoRepository goodsInfoRepository,
            IGoodsSkuRepository goodsSkuRepository,
            IEquityCardsRepository equityCardsRepository,
            ICouponsRepository couponsRepository,
            ICouponsGoodsRepository couponsGoodsRepository,
            IMarketingRepository marketingRepository,
            IMarketingActivityGoodsRepository marketingActivityGoodsRepository,
            IOrderGoodsRepository orderGoodsRepository,
            ILogger<ShopGoodsPublicAppService> logger, IOrderGoodsReviewsRepository orderGoodsReviewsRepository)
        {
            // Dependencies are stored as given with no checks, so a missing one surfaces only when
            // a method first uses it.
            _channelRepository = channelRepository;
            _sitesRepository = sitesRepository;
            _goodsRepository = goodsRepository;
            _goodsCategoriesRepository = goodsCategoriesRepository;
            _goodsInfoRepository = goodsInfoRepository;
            _goodsSkuRepository = goodsSkuRepository;
            _equityCardsRepository = equityCardsRepository;
            _couponsRepository = couponsRepository;
            _couponsGoodsRepository = couponsGoodsRepository;
            _marketingRepository = marketingRepository;
            _marketingActivityGoodsRepository = marketingActivityGoodsRepository;
            _orderGoodsRepository = orderGoodsRepository;
            _logger = logger;
            _orderGoodsReviewsRepository = orderGoodsReviewsRepository;
        }
         /// <summary>
        /// 分页列表Sku
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
		public virtual async Task<PagedResultDto<GoodSkuPageResponseDto>> GetGoodSkuPageAsync(GoodSkuPageRequestDto input)
        {
            // Pages goods, then emits one entry per selected SKU of each goods, so Items can hold
            // several entries for one goods or none. With GoodsSkuIds set, only those SKUs are
            // emitted; otherwise only SKUs flagged IsDefault are. Example: GoodsSkuIds = [A],
            // goods G1 has SKUs A and B, and G2 has only the default SKU C. Items then holds one
            // entry (G1, A), and G2 is left out. With GoodsSkuIds empty, G1 gives its default SKU
            // if it has one, and G2 gives C.
            List<GoodSkuPageResponseDto> finalList = new List<GoodSkuPageResponseDto>();
            // Stays Guid.Empty unless a running rush or group activity is found for the requested
            // SKUs. Empty later means no forced activity, so the helper falls back to the goods'
            // own link.
            Guid guidMarketingId = Guid.Empty;

            // GoodsSkuIds must not be null here, because Any() is called on it directly and Count
            // is read on it later.
            if (input.GoodsSkuIds.Any()) {
                var queryableGoodsSku = await _goodsSkuRepository.GetQueryableAsync();
                // Fetches only enabled, undeleted link rows whose SkuId is among the requested
                // SKUs. Their distinct marketing ids bound the activity search below.
                var marketingActivityGoodsInfos = await _marketingActivityGoodsRepository.GetListAsync(x =>
                    x.Status == MarketingStatus.Enabled && x.DeletionTime == null &&
                    input.GoodsSkuIds.Contains(x.SkuId));

                if (marketingActivityGoodsInfos.Any()) {
                    var marketingIds = marketingActivityGoodsInfos.Select(x => x.MarketingId).ToList();
                    marketingIds = marketingIds.Distinct().ToList();
                    // Uses local time. An activity counts only when StartTime < now < EndTime,
                    // with both bounds exclusive.
                    var now = DateTime.Now;
                    // The sales channel picks the activity type: Store looks for RushPurchase and
                    // Group looks for GroupPurchase. Any other channel leaves the id empty.
                    if (input.SalesChannelType == SalesChannelType.Store)
                    {
                        //抢购活动
                        var rushList = await _marketingRepository.GetListAsync(x =>
                            x.Status == MarketingStatus.Enabled && x.DeletionTime == null &&
                            x.StartTime < now && x.EndTime > now &&
                            x.Type == MarketingType.RushPurchase &&
                            marketingIds.Contains(x.Id));
                        // If several activities qualify, only the first one returned is kept. It
                        // then applies to every emitted SKU on the page, not just the SKU it was
                        // linked to.
                        var rush = rushList.FirstOrDefault();
                        if (rush is not null)
                        {
                            guidMarketingId = rush.Id;
                        }

                    }
                    else if (input.SalesChannelType == SalesChannelType.Group)
                    {
                        //拼团活动
                        var rushList = await _marketingRepository.GetListAsync(x =>
                            x.Status == MarketingStatus.Enabled && x.DeletionTime == null &&
                            x.StartTime < now && x.EndTime > now &&
                            x.Type == MarketingType.GroupPurchase &&
                            marketingIds.Contains(x.Id));
                        var rush = rushList.FirstOrDefault();
                        if (rush is not null)
                        {
                            guidMarketingId = rush.Id;
                        }
                    }

                }
            }

            // A channel without a site is resolved to the channel's site so that the site filter
            // below applies. An explicit SiteId is never overwritten.
            if (input.SiteId is null && input.ChannelId is not null)
            {
                // ChannelId is not null in this branch, so the Guid.Empty fallback is never used.
                var channelInfo = await _channelRepository.GetAsync(input.ChannelId ?? Guid.Empty);
               
                    var siteInfo = await _sitesRepository.GetAsync(channelInfo.SiteId);
                    input.SiteId = siteInfo.Id;
                
            }

            // Three sort entries go to the repository in order: the request's top-sort type, the
            // chosen sort type, then a fixed DESC. How each entry maps to columns is decided by
            // the repository.
            List<Domain.Shared.OrderBy<Goods, Guid>> orderBy = new List<Domain.Shared.OrderBy<Goods, Guid>>();
            Domain.Shared.OrderBy<Goods, Guid> oder = new Domain.Shared.OrderBy<Goods, Guid>();
            oder.Type = input.IsTopSort;
            orderBy.Add(oder);
            Domain.Shared.OrderBy<Goods, Guid> oder2 = new Domain.Shared.OrderBy<Goods, Guid>();
            oder2.Type = input.SortTypeRequestTypeEnum;
            orderBy.Add(oder2);
            Domain.Shared.OrderBy<Goods, Guid> oder3 = new Domain.Shared.OrderBy<Goods, Guid>();
            oder3.Type = OrderByType.DESC;
            orderBy.Add(oder3);
            // Only filters the caller actually set are added, and the string keys must match those
            // the goods repository expects. The same dictionary feeds both the page query and the
            // total count, so the two filter identically.
            Dictionary<string, object> selectParams = new Dictionary<string, object>();
            if (input.ChannelId is not null)
            {
                selectParams.Add("ChannelId", input.ChannelId);
            }
            if (input.SiteId is not null)
            {
                selectParams.Add("SiteId", input.SiteId);
            }
            if (!string.IsNullOrEmpty(input.Title))
            {
                selectParams.Add("Title", input.Title);
            }
            // CategoriesIds is added whenever it is non-null, even when empty; the repository
            // decides what an empty list means.
            if (input.CategoriesIds is not null)
            {
                selectParams.Add("CategoriesIds", input.CategoriesIds);
            }
            if (input.CreationTime is not null)
            {
                selectParams.Add("CreationTime", input.CreationTime);
            }
            if (input.IsNew is not null)
            {
                selectParams.Add("IsNew", input.IsNew);
            }
            if (input.IsShow is not null)
            {
                selectParams.Add("IsShow", input.IsShow);
            }
            if (input.IsSoldOut is not null)
            {
                selectParams.Add("IsSoldOut", input.IsSoldOut);
            }
            if (input.IsTop is not null)
            {
                selectParams.Add("IsTop", input.IsTop);
            }
            if (input.StatusList is not null)
            {
                selectParams.Add("StatusList", input.StatusList);
            }


            // Both input.Sorting and the orderBy list are passed, and the repository decides how
            // they combine.
            var goodsList = await _goodsRepository.GetPagedListAsync(input.SkipCount, input.MaxResultCount, input.Sorting, selectParams,orderBy);

            // Loads all SKUs for the page's goods in one query instead of one per goods. Because
            // of AsNoTracking, edits made to these objects below are not saved.
            var ids = goodsList.Select(x => x.Id).ToArray();
            var queryableGoodsSkus = await _goodsSkuRepository.GetQueryableAsync();
            var allGoodsSkus = queryableGoodsSkus.AsNoTracking().Where(x => ids.Contains(x.GoodsId)).ToList();

            // Inside this block the current tenant is switched to null (host), so the per-SKU
            // marketing queries run without the caller's tenant. The previous tenant comes back
            // when the using block ends.
            using (CurrentTenant.Change(null))
            {
                foreach (var item in goodsList)
                {
                    var goodsSku = allGoodsSkus.Where(x => x.GoodsId == item.Id).ToList();
                    // This initial entry is replaced before any use. Only entries built inside the
                    // SKU loops are added to the result.
                    var goodsSkuSingle = new GoodSkuPageResponseDto();
                    goodsSkuSingle.Goods = item;
                    if (goodsSku.Count > 0)
                    {
                        // This Count check matches the Any() check above, so an activity id found
                        // earlier can only be non-empty in this branch. In the default-SKU branch
                        // guidMarketingId is always Guid.Empty.
                        if (input.GoodsSkuIds.Count>0)
                        {
                            foreach (var skuItem in goodsSku)
                            {
                                // A requested SKU id that belongs to no goods on this page
                                // produces nothing.
                                if (input.GoodsSkuIds.Any(x=>x == skuItem.Id))
                                {
                                    goodsSkuSingle = new GoodSkuPageResponseDto { Goods = item };
                                    Guid? guidMarketingId1 = null;
                                    // Converts Guid.Empty to null so the helper treats it as no
                                    // forced activity.
                                    if (guidMarketingId != Guid.Empty)
                                    {
                                        guidMarketingId1 = guidMarketingId;
                                    }
                                    // Makes one helper call per emitted SKU, and each call runs
                                    // several queries. The result depends only on the goods id and
                                    // the shared activity id, so SKUs of the same goods get equal
                                    // marketing lists.
                                    var marketingInfoDtoList = await GetMarketingInfoFunctionAsync(item.Id, guidMarketingId1);
                                    if (marketingInfoDtoList.Any())
                                    {
                                        // When an activity applies, the SKU's thumb and title are
                                        // blanked in the response. The tracking-free load keeps
                                        // this change out of the database.
                                        skuItem.Thumb = "";
                                        skuItem.Title = "";
                                        goodsSkuSingle.MarketingInfo = marketingInfoDtoList;
                                    }
                                    goodsSkuSingle.GoodsSku = skuItem;
                                    finalList.Add(goodsSkuSingle);
                                }
                            }
                        }
                        else {
                            foreach (var skuItem in goodsSku)
                            {
                                // A goods with several SKUs marked IsDefault yields one entry per
                                // such SKU. A goods with none is omitted.
                                if (skuItem.IsDefault)
                                {
                                    goodsSkuSingle = new GoodSkuPageResponseDto { Goods = item };
                                    Guid? guidMarketingId1 = null;
                                    if (guidMarketingId != Guid.Empty)
                                    {
                                        guidMarketingId1 = guidMarketingId;
                                    }
                                    var marketingInfoDtoList = await GetMarketingInfoFunctionAsync(item.Id, guidMarketingId1);
                                    if (marketingInfoDtoList.Any())
                                    {
                                        skuItem.Thumb = "";
                                        skuItem.Title = "";
                                        goodsSkuSingle.MarketingInfo = marketingInfoDtoList;
                                    }
                                    goodsSkuSingle.GoodsSku = skuItem;
                                    finalList.Add(goodsSkuSingle);
                                }
                            }
                        }
                    }
                }
            }

            // TotalCount counts goods matching selectParams, not the SKU entries in Items. It is
            // therefore a goods count and can differ from the number of entries per page.
            return new PagedResultDto<GoodSkuPageResponseDto>
            {
                TotalCount = await _goodsRepository.GetCountAsync(selectParams),
                Items = finalList
            };
        }

        /// <summary>
        /// 商品详情
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<GoodsDetailDto> GetAsync(Guid id,ShopGoodsDetailRequestDto input)
        {
            // Returns an empty GoodsDetailDto, not null, when the goods is missing or its status
            // is not SoldOutStatus.In. Any exception is logged and rethrown unchanged.
            GoodsDetailDto response = new GoodsDetailDto();
            try {
                // Compares Status as integers against SoldOutStatus.In, so goods in any other
                // state are treated as not found.
                var goods = await _goodsRepository.FindAsync(x => x.Id == id && (int)x.Status == (int)(SoldOutStatus.In));
                if (goods is null)
                { return response; }

                GoodsDetailDto goodsDto = new GoodsDetailDto();
                // Copies properties from the entity into the DTO. Info, Thumb and SKUList are
                // always assigned afterwards, and EquityCardPrice and MarketingInfo when present,
                // each overriding the copied value.
                JsonHelper.CopyProperties(goods, goodsDto);

                var goodsInfoQueryable = await _goodsInfoRepository.GetListAsync(x=>x.GoodsId == id);
                // Uses only the first info row. With no row, null is passed to the mapper.
                var goodsInfo  = goodsInfoQueryable.FirstOrDefault();
                goodsDto.Info = ObjectMapper.Map<GoodsInfo, GoodsInfoDto>(goodsInfo);
                // Thumb holds comma-separated images: "a.jpg,b.jpg" gives two items, and an empty
                // string gives one empty item. A null Thumb throws here and reaches the catch
                // below.
                goodsDto.Thumb = goods.Thumb.Split(",").ToList();

                if (!string.IsNullOrEmpty(goods.EquityCardPrice))
                {
                    // The stored string is a JSON array of EquityCardPriceDto, and each entry's Id
                    // is looked up with one query per entry. A found card overwrites Name,
                    // Synopsis and ActivationPrice, while entries with unknown ids keep the values
                    // from the JSON.
                    var equityCardList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(goods.EquityCardPrice);
                    if (equityCardList.Count > 0)
                    {
                        foreach (var item in equityCardList)
                        {
                            EquityCards? equityCardInfo = (await _equityCardsRepository.GetListAsync(x => x.Id == item.Id)).FirstOrDefault();
                            if (equityCardInfo is not null)
                            {
                                item.Name = equityCardInfo.Name;
                                item.Synopsis = equityCardInfo.Synopsis;
                                item.ActivationPrice = equityCardInfo.Price;
                            }
                        }
                    }
                    // Assigned whenever the stored string is non-empty, including when it holds an
                    // empty array.
                    goodsDto.EquityCardPrice = equityCardList;
                }


                // GoodsDetailSKUDto
                List<GoodsDetailSKUDto> goodsSkuList = new List<GoodsDetailSKUDto>();

                var queryableGoodsSku = await _goodsSkuRepository.GetQueryableAsync();    
                // Lists SKUs by Sort descending, so a SKU with Sort 10 comes before one with Sort
                // 2.
                List<GoodsSKU> goodsSkus = queryableGoodsSku.Where(x => x.GoodsId == id).OrderByDescending(x => x.Sort).ToList();
                if (goodsSkus.Count > 0)
                {
                   
                    foreach (var item in goodsSkus)
                    {
                        GoodsDetailSKUDto goodsSku = new GoodsDetailSKUDto();
                        JsonHelper.CopyProperties(item, goodsSku);
                        // Each SKU carries its own equity card JSON, which is completed the same
                        // way as the goods-level one.
                        if (!string.IsNullOrEmpty(item.EquityCardPrice))
                        {
                            var equityCardList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(item.EquityCardPrice);
                            if (equityCardList.Count > 0)
                            {
                                foreach (var equityCard in equityCardList)
                                {
                                    // 会员权益卡
                                    EquityCards? equityCardInfo = (await _equityCardsRepository.GetListAsync(x => x.Id == equityCard.Id)).FirstOrDefault();
                                    if (equityCardInfo is not null)
                                    {
                                        equityCard.Name = equityCardInfo.Name;
                                        equityCard.Synopsis = equityCardInfo.Synopsis;
                                        equityCard.ActivationPrice = equityCardInfo.Price;
                                    }
                                }
                            }
                            goodsSku.EquityCardPrice = equityCardList;
                        }
                        goodsSkuList.Add(goodsSku);
                    }
                }

                // Always set, so a goods without SKUs gets an empty list rather than null.
                goodsDto.SKUList = goodsSkuList;

                // 营销活动
                var marketingInfoDtoList = await GetMarketingInfoFunctionAsync(goods.Id,input.MarketingId);
                if (marketingInfoDtoList.Any())
                {
                    goodsDto.MarketingInfo = marketingInfoDtoList;
                }

                response = goodsDto;
            }
            catch (Exception e)
            {
                // Logs the full exception text before rethrowing, so callers still receive the
                // original failure.
                _logger.LogError("获取商品详情异常：" + e.ToString());
                throw;
            }
           
            return response;
        }

        /// <summary>
        /// SKU编码获取商品详情
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<ShopGoodsBySKUResponseDto> GetShopGoodsBySKUAsync(ShopGoodsBySKURequestDto input)
        {
            // Looks up the SKU by id, then its goods if the status is SoldOutStatus.In, and
            // returns the empty DTO if either is missing. Otherwise it fills the goods, marketing
            // and SKU parts in that order.
            ShopGoodsBySKUResponseDto response = new ShopGoodsBySKUResponseDto();
            try
            {
                var goodsSkuInfo = await (await _goodsSkuRepository.GetQueryableAsync()).FirstOrDefaultAsync(x => x.Id == input.Id);
                if (goodsSkuInfo is null)
                { return response; }
                // Uses the same status rule as GetAsync: only goods in SoldOutStatus.In are
                // returned.
                var goodsInfo = await _goodsRepository.FindAsync(x => x.Id == goodsSkuInfo.GoodsId && (int)x.Status == (int)(SoldOutStatus.In));
                if (goodsInfo is null)
                { return response; }
                // GoodsInfo is set before the marketing and SKU lookups, so an early return below
                // still carries it.
                response.GoodsInfo = ObjectMapper.Map<Goods, ShopGoodsListDto>(goodsInfo);

                // The helper re-reads the SKU and works from the SKU's goods link. It also copies
                // input.Number into discount entries.
                var marketingInfoDtoList = await GetMarketingInfoBySkuIdFunctionAsync(input);
                if (marketingInfoDtoList.Any())
                {
                    response.MarketingInfo = marketingInfoDtoList;
                }

                // Reads the same SKU again. If it vanished since the first read, the response goes
                // out without SKUInfo.
                var skuInfo = await (await _goodsSkuRepository.GetQueryableAsync()).FirstOrDefaultAsync(x => x.Id == input.Id);
                if (skuInfo is null)
                {
                    return response;
                }

                response.SKUInfo = ObjectMapper.Map<GoodsSKU, GoodsDetailSKUDto>(skuInfo);

                // Completes the equity card entries as in the detail methods and places them on
                // the mapped SKU DTO.
                if (!string.IsNullOrEmpty(skuInfo.EquityCardPrice))
                {
                    var equityCardList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(skuInfo.EquityCardPrice);
                    if (equityCardList.Count > 0)
                    {
                        foreach (var equityCard in equityCardList)
                        {
                            // 会员权益卡
                            EquityCards? equityCardInfo = (await _equityCardsRepository.GetListAsync(x => x.Id == equityCard.Id)).FirstOrDefault();
                            if (equityCardInfo is not null)
                            {
                                equityCard.Name = equityCardInfo.Name;
                                equityCard.Synopsis = equityCardInfo.Synopsis;
                                equityCard.ActivationPrice = equityCardInfo.Price;
                            }
                        }
                    }
                    response.SKUInfo.EquityCardPrice = equityCardList;
                }

            }
            catch (Exception e)
            {
                _logger.LogError("获取商品详情异常：" + e.ToString());
                throw;
            }
            return response;
        }

        /// <summary>
        /// 根据商品Id获取营销活动
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task<List<MarketingInfoDto>> GetMarketingInfoFunctionAsync(Guid id,Guid? marketingId)
        {
            // Builds at most one marketing entry for a goods. An explicit activity id wins when
            // that activity is not Disable; otherwise the first link row for the goods picks the
            // activity, which must be inside its time window. Returns an empty list when nothing
            // applies.
            List<MarketingInfoDto> marketingInfoDtoList = new List<MarketingInfoDto>();
            var nowDate = DateTime.Now;
            // Only the first link row is used, so other activities linked to the same goods are
            // ignored. This helper does not consult the link row's own status.
            var goodsMarketingRelation = await _marketingActivityGoodsRepository.GetListAsync(x => x.GoodsId == id);
            var marketingActivityGoodsInfo = goodsMarketingRelation.FirstOrDefault();

            List<Marketing.Marketing> marketingList;
            Marketing.Marketing? marketingInfo=null;

            if (marketingId != null)
            {
                // Fetches the forced activity with ABP's GetAsync, which throws when no row
                // matches. Only its Disable status is checked, not its time window, so an ended
                // but enabled activity still yields an entry.
                marketingInfo = await _marketingRepository.GetAsync(x => x.Id == marketingId);
                if (marketingInfo.Status == MarketingStatus.Disable)
                {
                    marketingInfo = null;
                }
            }

            // Also reached when the forced activity was disabled, in which case the request falls
            // back to the goods' own link.
            if (marketingInfo == null)
            {
                if (marketingActivityGoodsInfo is null)
                {
                    return marketingInfoDtoList;
                }

                // The window here is StartTime <= now < EndTime, with an inclusive start, unlike
                // the exclusive start in the page method. Activity status is not filtered in this
                // query.
                marketingList = await _marketingRepository.GetListAsync(x =>
                x.Id == marketingActivityGoodsInfo.MarketingId && x.StartTime <= nowDate && x.EndTime > nowDate);
                marketingInfo = marketingList.FirstOrDefault();
                if (marketingInfo == null)
                {
                    return marketingInfoDtoList;
                }

                // 判断当前营销活动是否已失效
                if (DateTimeUtil.CalcDateDay(marketingInfo.EndTime, DateTime.Now) <= 0)
                {
                    return marketingInfoDtoList;
                }
            }
    

            // The activity type alone decides the entry's shape. Discount entries carry amounts,
            // several types carry null selection info, and BuyGift, ProductHappyBuyMore,
            // OrderComplaint and unknown types add nothing.
            switch (marketingInfo.Type)
            {
                case MarketingType.OrderClearingDiscount:
                    // For OrderClearingDiscount, FullReduction copies the reduction amount, and
                    // Full copies both the amount and the discount. Any other EffectiveCondition
                    // adds no entry.
                    if (marketingInfo.EffectiveCondition == EffectiveCondition.FullReduction)
                    {
                        // 下单减去
                        MarketingInfoDto marketingInfoDto = new MarketingInfoDto();
                        marketingInfoDto.MarketingId = marketingInfo.Id;
                        marketingInfoDto.MarketingName = marketingInfo.Name;
                        marketingInfoDto.MarketingType = MarketingType.OrderClearingDiscount;
                        marketingInfoDto.MarketingSelectionInfo = new OrderMarketingCountDto();
                        marketingInfoDto.MarketingSelectionInfo.Amount = marketingInfo.FullReduction;
                        marketingInfoDtoList.Add(marketingInfoDto);
                    }
                    else if (marketingInfo.EffectiveCondition == EffectiveCondition.Full)
                    {
                        MarketingInfoDto marketingInfoDto = new MarketingInfoDto();
                        marketingInfoDto.MarketingId = marketingInfo.Id;
                        marketingInfoDto.MarketingName = marketingInfo.Name;
                        marketingInfoDto.MarketingType = MarketingType.OrderClearingDiscount;
                        marketingInfoDto.MarketingSelectionInfo = new OrderMarketingCountDto();
                        marketingInfoDto.MarketingSelectionInfo.Amount = marketingInfo.Amount;
                        marketingInfoDto.MarketingSelectionInfo.Discount = marketingInfo.Discount;
                        marketingInfoDtoList.Add(marketingInfoDto);
                    }
                      
                    break;
                case MarketingType.BuyGift:
                    // 满赠
                  

                    break;
                case MarketingType.ProductHappyBuyMore:
                    //加价购
                   
                    break;
                case MarketingType.NewUserExclusiveGift:
                    // 新人礼
                    var orderGoodsList = await _orderGoodsRepository.GetListAsync(x => x.GoodsId == id);

                    if (orderGoodsList == null | orderGoodsList.Count == 0)
                    {
                        MarketingInfoDto marketingInfoDto = new MarketingInfoDto();
                        marketingInfoDto.MarketingId = marketingInfo.Id;
                        marketingInfoDto.MarketingName = marketingInfo.Name;
                        marketingInfoDto.MarketingType = MarketingType.NewUserExclusiveGift;
                        marketingInfoDto.MarketingSelectionInfo = null;
                        marketingInfoDtoList.Add(marketingInfoDto);
                    }

                    break;
                case MarketingType.OrderComplaint:
                    // 投诉有奖

                    break;
                case MarketingType.BuySomeGoodsGetFree:
                    // 买几送几
                    MarketingInfoDto marketingBuySomeGetFree = new MarketingInfoDto();
                    marketingBuySomeGetFree.MarketingId = marketingInfo.Id;
                    marketingBuySomeGetFree.MarketingName = marketingInfo.Name;
                    marketingBuySomeGetFree.MarketingType = MarketingType.BuySomeGoodsGetFree;
                    marketingBuySomeGetFree.MarketingSelectionInfo = null;
                    marketingInfoDtoList.Add(marketingBuySomeGetFree);
                    break;
                case MarketingType.RushPurchase:

                    //抢购的购物车时展现优惠金额
                    //抢购的搜索商品时需要展现样式(标识只判断有无活动 不需要判断是否购买了)
                   // 抢购的商品详情，只展现标识
                    //抢购的订单详情，只展现标识

                    MarketingInfoDto marketingRushPurchase = new MarketingInfoDto();
                    // Rush entries are badges only: MarketingSelectionInfo stays null, so no
                    // amount is exposed here.
                    marketingRushPurchase.MarketingId = marketingInfo.Id;
                    marketingRushPurchase.MarketingName = marketingInfo.Name;
                    marketingRushPurchase.MarketingType = MarketingType.RushPurchase;
                    marketingRushPurchase.MarketingSelectionInfo = null;
                    marketingInfoDtoList.Add(marketingRushPurchase);
                    break;
                case MarketingType.GroupPurchase:
                    //选中商品结算时展示判断展示不拼团还是下次团免(会员价格，  团长免，如团长免，一直展现团长免，直到自己购买了能够免优惠，之后再展现拼团的样式。)[能够获得的优惠金额]
                    //选中团品结算时，在创建订单时，判断团长是否免是否能够跳转到订单详情
                    //团品参团时，搜索商品时，当前付款价格（已经优惠金额）
                    //团品参团判断商品团购还是免费。(商品详情里）团长分开团购，团员参团团购
                    //团品参团是订单详情进行展示
                    //团长在订单详情展示
                    //团长在订单列表展示
                    //团员在订单列表展示

                    MarketingInfoDto marketingGroupPurchase = new MarketingInfoDto();
                    // Group purchase entries have the same badge-only shape as rush purchase
                    // entries, with no selection info.
                    marketingGroupPurchase.MarketingId = marketingInfo.Id;
                    marketingGroupPurchase.MarketingName = marketingInfo.Name;
                    marketingGroupPurchase.MarketingType = MarketingType.GroupPurchase;
                    marketingGroupPurchase.MarketingSelectionInfo = null;
                    marketingInfoDtoList.Add(marketingGroupPurchase);

                    break;
                default:
                    break;
            }

            return marketingInfoDtoList;
        }

        /// <summary>
        /// 根据商品Id和Sku获取营销活动
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private async Task<List<MarketingInfoDto>> GetMarketingInfoBySkuIdFunctionAsync(ShopGoodsBySKURequestDto input)
        {
            // SKU-based counterpart of the goods helper. It finds the SKU, takes the first link
            // row for its goods, and returns an empty list if there is no link or its status is
            // Disable. It never takes a forced activity id, and its discount entries also carry
            // input.Number as ProductQuantity.
            List<MarketingInfoDto> marketingInfoDtoList = new List<MarketingInfoDto>();
            var goodsSkuInfo = await (await _goodsSkuRepository.GetQueryableAsync()).FirstOrDefaultAsync(x => x.Id == input.Id);
            if (goodsSkuInfo is null)
            {
                return marketingInfoDtoList;
            }

            // Matches links by the SKU's goods id, not the SKU id, so every SKU of a goods gets
            // the same activity.
            var goodsMarketingRelation = await _marketingActivityGoodsRepository.GetListAsync(x => x.GoodsId == goodsSkuInfo.GoodsId);
            var marketingActivityGoodsInfo = goodsMarketingRelation.FirstOrDefault();
            if (marketingActivityGoodsInfo is null || marketingActivityGoodsInfo.Status == MarketingStatus.Disable)
            {
                return marketingInfoDtoList;
            }
            
            var nowDate = DateTime.Now;
            // Applies the same StartTime <= now < EndTime window and CalcDateDay end check as the
            // goods helper.
            var marketingList = await _marketingRepository.GetListAsync(x => 
            x.Id == marketingActivityGoodsInfo.MarketingId && x.StartTime <= nowDate && x.EndTime > nowDate);
            var marketingInfo = marketingList.FirstOrDefault();
            if (marketingInfo == null)
            {
                return marketingInfoDtoList;
            }

            // 判断当前营销活动是否已失效
            if (DateTimeUtil.CalcDateDay(marketingInfo.EndTime, DateTime.Now) <= 0)
            {
                return marketingInfoDtoList;
            }

            switch (marketingInfo.Type)
            {
                case MarketingType.OrderClearingDiscount:
                    if (marketingInfo.EffectiveCondition == EffectiveCondition.FullReduction)
                    {
                        // 下单减去
                        MarketingInfoDto marketingInfoDto = new MarketingInfoDto();
                        marketingInfoDto.MarketingId = marketingInfo.Id;
                        marketingInfoDto.MarketingName = marketingInfo.Name;
                        marketingInfoDto.MarketingType = MarketingType.OrderClearingDiscount;
                        marketingInfoDto.MarketingSelectionInfo = new OrderMarketingCountDto();
                        marketingInfoDto.MarketingSelectionInfo.Amount = marketingInfo.FullReduction;
                        // ProductQuantity echoes the requested number as given; zero or negative
                        // values pass through unchanged.
                        marketingInfoDto.MarketingSelectionInfo.ProductQuantity = input.Number;
                        marketingInfoDtoList.Add(marketingInfoDto);
                    }
                    else if (marketingInfo.EffectiveCondition == EffectiveCondition.Full)
                    {
                        MarketingInfoDto marketingInfoDto = new MarketingInfoDto();
                        marketingInfoDto.MarketingId = marketingInfo.Id;
                        marketingInfoDto.MarketingName = marketingInfo.Name;
                        marketingInfoDto.MarketingType = MarketingType.OrderClearingDiscount;
                        marketingInfoDto.MarketingSelectionInfo = new OrderMarketingCountDto();
                        marketingInfoDto.MarketingSelectionInfo.Amount = marketingInfo.Amount;
                        marketingInfoDto.MarketingSelectionInfo.Discount = marketingInfo.Discount;
                        marketingInfoDto.MarketingSelectionInfo.ProductQuantity = input.Number;
                        marketingInfoDtoList.Add(marketingInfoDto);
                    }

                    break;
                case MarketingType.BuyGift:
                    // 满赠


                    break;
                case MarketingType.ProductHappyBuyMore:
                    //加价购

                    break;
                case MarketingType.NewUserExclusiveGift:
                    // 新人礼
                    var orderGoodsList = await _orderGoodsRepository.GetListAsync(x => x.GoodsId == goodsSkuInfo.GoodsId);

                    if (orderGoodsList == null | orderGoodsList.Count == 0)
                    {
                        MarketingInfoDto marketingInfoDto = new MarketingInfoDto();
                        marketingInfoDto.MarketingId = marketingInfo.Id;
                        marketingInfoDto.MarketingName = marketingInfo.Name;
                        marketingInfoDto.MarketingType = MarketingType.NewUserExclusiveGift;
                        marketingInfoDto.MarketingSelectionInfo = null;
                        marketingInfoDtoList.Add(marketingInfoDto);
                    }

                    break;
                case MarketingType.OrderComplaint:
                    // 投诉有奖

                    break;
                case MarketingType.BuySomeGoodsGetFree:
                    // 买几送几
                    MarketingInfoDto marketingBuySomeGetFree = new MarketingInfoDto();
                    marketingBuySomeGetFree.MarketingId = marketingInfo.Id;
                    marketingBuySomeGetFree.MarketingName = marketingInfo.Name;
                    marketingBuySomeGetFree.MarketingType = MarketingType.BuySomeGoodsGetFree;
                    marketingBuySomeGetFree.MarketingSelectionInfo = null;
                    marketingInfoDtoList.Add(marketingBuySomeGetFree);
                    break;
                case MarketingType.RushPurchase:
                    // 抢购
                    MarketingInfoDto marketingRushPurchase = new MarketingInfoDto();
                    marketingRushPurchase.MarketingId = marketingInfo.Id;
                    marketingRushPurchase.MarketingName = marketingInfo.Name;
                    marketingRushPurchase.MarketingType = MarketingType.RushPurchase;
                    marketingRushPurchase.MarketingSelectionInfo = null;
                    marketingInfoDtoList.Add(marketingRushPurchase);
                    break;
                case MarketingType.GroupPurchase:
                    //选中商品结算时展示判断展示不拼团还是下次团免(会员价格，  团长免，如团长免，一直展现团长免，直到自己购买了能够免优惠，之后再展现拼团的样式。)[能够获得的优惠金额]
                //选中团品结算时，在创建订单时，判断团长是否免是否能够跳转到订单详情
                //团品参团时，搜索商品时，当前付款价格（已经优惠金额）
                //团品参团判断商品团购还是免费。(商品详情里）团长分开团购，团员参团团购
                //团品参团是订单详情进行展示
                //团长在订单详情展示
                //团长在订单列表展示
                //团员在订单列表展示


                    // 拼团
                    MarketingInfoDto marketingGroupPurchase = new MarketingInfoDto();
                    marketingGroupPurchase.MarketingId = marketingInfo.Id;
                    marketingGroupPurchase.MarketingName = marketingInfo.Name;
                    marketingGroupPurchase.MarketingType = MarketingType.GroupPurchase;
                    marketingGroupPurchase.MarketingSelectionInfo = null;
                    marketingInfoDtoList.Add(marketingGroupPurchase);

                    break;
                default:
                    break;
            }

            return marketingInfoDtoList;
        }

        /// <summary>
        /// 商品Sku编码获取商品详情
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<GoodsDetailDto> GetGoodsInfoBySkuCode(string code)
        {
            // Finds a SKU by its code and returns the detail view of the owning goods, built the
            // same way as GetAsync but with no forced activity. A missing SKU, or a goods not in
            // SoldOutStatus.In, yields an empty DTO.
            GoodsDetailDto response = new GoodsDetailDto();
            try
            {
                var queryableGoodsSku = await _goodsSkuRepository.GetQueryableAsync();
                // If several SKUs share the code, the first row returned is used.
                var goodsSkuInfo = queryableGoodsSku.Where(x => x.Code == code).FirstOrDefault();
                if (goodsSkuInfo is null)
                { return response; }

                // Applies the same status rule as the other detail methods, keyed by the found
                // SKU's goods id.
                var goods = await _goodsRepository.FindAsync(x => x.Id == goodsSkuInfo.GoodsId && (int)x.Status == (int)(SoldOutStatus.In));
                if (goods is null)
                { return response; }

                GoodsDetailDto goodsDto = new GoodsDetailDto();
                JsonHelper.CopyProperties(goods, goodsDto);

                // Uses the first info row of the SKU's goods; with none, null is passed to the
                // mapper.
                var goodsInfoQueryable = await _goodsInfoRepository.GetListAsync(x => x.GoodsId == goodsSkuInfo.GoodsId);
                var goodsInfo = goodsInfoQueryable.FirstOrDefault();
                goodsDto.Info = ObjectMapper.Map<GoodsInfo, GoodsInfoDto>(goodsInfo);
                goodsDto.Thumb = goods.Thumb.Split(",").ToList();

                if (!string.IsNullOrEmpty(goods.EquityCardPrice))
                {
                    var equityCardList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(goods.EquityCardPrice);
                    if (equityCardList.Count > 0)
                    {
                        foreach (var item in equityCardList)
                        {
                            EquityCards? equityCardInfo = (await _equityCardsRepository.GetListAsync(x => x.Id == item.Id)).FirstOrDefault();
                            if (equityCardInfo is not null)
                            {
                                item.Name = equityCardInfo.Name;
                                item.Synopsis = equityCardInfo.Synopsis;
                                item.ActivationPrice = equityCardInfo.Price;
                            }
                        }
                    }
                    goodsDto.EquityCardPrice = equityCardList;
                }

                // GoodsDetailSKUDto
                List<GoodsDetailSKUDto> goodsSkuList = new List<GoodsDetailSKUDto>();

                // Reuses the same queryable to list every SKU of the found SKU's goods, Sort
                // descending. The found SKU is among them, with nothing marking it.
                List<GoodsSKU> goodsSkus = queryableGoodsSku.Where(x => x.GoodsId == goodsSkuInfo.GoodsId).OrderByDescending(x => x.Sort).ToList();
                if (goodsSkus.Count > 0)
                {

                    foreach (var item in goodsSkus)
                    {
                        GoodsDetailSKUDto goodsSku = new GoodsDetailSKUDto();
                        JsonHelper.CopyProperties(item, goodsSku);
                        if (!string.IsNullOrEmpty(item.EquityCardPrice))
                        {
                            var equityCardList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(item.EquityCardPrice);
                            if (equityCardList.Count > 0)
                            {
                                foreach (var equityCard in equityCardList)
                                {
                                    // 会员权益卡
                                    EquityCards? equityCardInfo = (await _equityCardsRepository.GetListAsync(x => x.Id == equityCard.Id)).FirstOrDefault();
                                    if (equityCardInfo is not null)
                                    {
                                        equityCard.Name = equityCardInfo.Name;
                                        equityCard.Synopsis = equityCardInfo.Synopsis;
                                        equityCard.ActivationPrice = equityCardInfo.Price;
                                    }
                                }
                            }
                            goodsSku.EquityCardPrice = equityCardList;
                        }
                        goodsSkuList.Add(goodsSku);
                    }
                }

                goodsDto.SKUList = goodsSkuList;

                // 营销活动
                var marketingInfoDtoList = await GetMarketingInfoFunctionAsync(goodsSkuInfo.GoodsId,null);
                if (marketingInfoDtoList.Any())
                {
                    goodsDto.MarketingInfo = marketingInfoDtoList;
                }

                response = goodsDto;
            }
            catch (Exception e)
            {
                _logger.LogError("商品Sku编码获取商品详情异常：" + e.ToString());
                throw;
            }

            return response;
        }
    }
}
