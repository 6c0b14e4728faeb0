/*
 * Serves the admin side of shop promotions and of the configs they are stored under. It pages,
 * reads, creates and updates promotions and configs through the injected repositories and domain
 * managers. Before a promotion is shown, goods-typed and SKU-typed entries are checked against
 * live rows. CheckMarketingGoodSku and inline queries look for overlapping displayed promotions,
 * and the update path can close other promotions that share SKUs. Public methods run in a unit of
 * work, and most catch exceptions, log them and return a response whose Result was never set to
 * true.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Security;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Extension;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// 营销工具管理端接口
/// </summary>
[Authorize]
public partial class ShopMarketingAdminAppService : ApplicationService,
    IShopMarketingAdminAppService
{
    private readonly ILogger<ShopMarketingAdminAppService> _logger;
    private readonly IMarketingRepository _marketingRepository;
    private readonly IMarketingActivityGoodsRepository _marketingActivityGoodsRepository;
    private readonly IMarketingActivityOrdersRepository _marketingActivityOrdersRepository;
    private readonly IMarketingNoticeLogRepository _marketingNoticeLog;
    private readonly IMarketingSessionRepository _marketingSessionRepository;
    private readonly IMarketingStatisticRepository _marketingStatisticRepository;
    private readonly IUserLevelsRepository _userLevelsRepository;
    /// <summary>
    /// This and _goodsSkuRepository share the IGoodsSkuRepository type; lookups of SKU rows by id
    /// go through this field, while listing every SKU of one goods row goes through
    /// _goodsSkuRepository.
    /// </summary>
    private readonly IGoodsSkuRepository _skuRepository;
    private readonly IGoodsRepository _goodsRepository;
    private readonly MarketingManager _marketingManager;
    private readonly MarketingActivityGoodsManager _marketingActivityGoodsManager;
    private readonly IMarketingConfigRepository _marketingConfigRepository;
    private readonly MarketingConfigManager _marketingConfigManager;
    private readonly IGoodsSkuRepository _goodsSkuRepository;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="marketingRepository"></param>
    /// <param name="marketingActivityGoodsRepository"></param>
    /// <param name="marketingActivityOrdersRepository"></param>
    /// <param name="marketingNoticeLog"></param>
    /// <param name="marketingSessionRepository"></param>
    /// <param name="marketingStatisticRepository"></param>
    /// <param name="userLevelsRepository"></param>
    /// <param name="skuRepository"></param>
    /// <param name="goodsRepository"></param>
    /// <param name="marketingManager"></param>
    /// <param name="marketingActivityGoodsManager"></param>
    /// <param name="marketingConfigRepository"></param>
    /// <param name="marketingConfigManager"></param>
    /// <param name="goodsSkuRepository"></param>
    public ShopMarketingAdminAppService(
        ILogger<ShopMarketingAdminAppService> logger,
        IMarketingRepository marketingRepository,
        IMarketingActivityGoodsRepository marketingActivityGoodsRepository,
        IMarketingActivityOrdersRepository marketingActivityOrdersRepository,
        IMarketingNoticeLogRepository marketingNoticeLog,
        IMarketingSessionRepository marketingSessionRepository,
        IMarketingStatisticRepository marketingStatisticRepository,
        IUserLevelsRepository userLevelsRepository,
        IGoodsSkuRepository skuRepository,
        IGoodsRepository goodsRepository,
        MarketingManager marketingManager,
        MarketingActivityGoodsManager marketingActivityGoodsManager,
        IMarketingConfigRepository marketingConfigRepository,
        MarketingConfigManager marketingConfigManager,
        IGoodsSkuRepository goodsSkuRepository)
    {
        _logger = logger;
        _marketingRepository = marketingRepository;
        _marketingActivityGoodsRepository = marketingActivityGoodsRepository;
        _marketingActivityOrdersRepository = marketingActivityOrdersRepository;
        _marketingNoticeLog = marketingNoticeLog;
        _marketingSessionRepository = marketingSessionRepository;
        _marketingStatisticRepository = marketingStatisticRepository;
        _userLevelsRepository = userLevelsRepository;
        _skuRepository = skuRepository;
        _goodsRepository = goodsRepository;
        _marketingManager = marketingManager;
        _marketingActivityGoodsManager = marketingActivityGoodsManager;
        _marketingConfigRepository = marketingConfigRepository;
        _marketingConfigManager = marketingConfigManager;
        _goodsSkuRepository = goodsSkuRepository;
    }

    /// <summary>
    /// 获取营销活动列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<PagedResultDto<ShopMarketingPageResponseDto>> GetMarketingPageFunctionAsync(ShopMarketingPageRequestDto input)
    {
        // The paged result wraps this same list instance, so the DTOs added to items further down
        // are what the caller receives; TotalCount is set separately before paging.
        var items = new List<ShopMarketingPageResponseDto>();
        var result = new PagedResultDto<ShopMarketingPageResponseDto>(0, items);
        // ConditionType None makes the second operand true for every row, so no type filter
        // applies; for example, ConditionType Seckill keeps only Seckill promotions.
        var queryable = _marketingRepository.Where(x => x.Type == input.ConditionType || input.ConditionType == ShopMarketingType.None);

        if (!string.IsNullOrWhiteSpace(input.Title))
        {
            // Contains becomes a substring match in the database query, so a title fragment is
            // enough to find a promotion.
            queryable = queryable.Where(x => x.Title.Contains(input.Title));
        }
        //动态组合筛选条件  
        if (input.Status != null && input.Status.Count != 0)
        {
            // A null or empty Status list adds no filter; otherwise a row is kept when its Status
            // is any of the listed values.
            queryable = queryable.Where(x => input.Status.Contains(x.Status));
        }

        // The count runs synchronously on the filtered query before any Skip or Take, so
        // TotalCount covers every match and not just the returned page.
        result.TotalCount = queryable.Count();
        // Sorts by Status ascending and then newest first, so paging is stable only within that
        // order.
        IQueryable<Marketing> marketingList = queryable.OrderBy(x => x.Status)
                        .ThenByDescending(x => x.CreationTime);
        // Group promotions, and any list with GetAll set, skip paging and return every matching
        // row. All others are paged by SkipCount and MaxResultCount.
        if (input.ConditionType != ShopMarketingType.Group && !input.GetAll)
        {
            // PageBy applies SkipCount then MaxResultCount; with SkipCount 20 and MaxResultCount
            // 10 the page holds matches 21 to 30 in the sort order.
            marketingList = marketingList.PageBy(input.SkipCount, input.MaxResultCount);
        }

        // The query first runs here, and it loads whole Marketing entities, including Config,
        // which the membership branch parses.
        var data = await marketingList.ToListAsync().ConfigureAwait(false);

        // With no promotions on the page the method returns TotalCount with an empty item list,
        // and no goods or SKU queries are made.
        if (!data.IsNullOrEmpty())
        {
            //所有活动Ids
            List<Guid> marketingIds = data.Select(x => x.Id).ToList();

            //获取所有活动商品信息
            var allMarketingGoody = await _marketingActivityGoodsRepository.Where(x => marketingIds.Contains(x.MarketingId))
                      .ToListAsync().ConfigureAwait(false);

            // ToListAsync yields a list, possibly empty; an empty list still enters this block,
            // and each promotion then gets a TotalStock of 0.
            if (allMarketingGoody != null)
            {
                //所有活动商品Id
                var allMarketingSkuIds = allMarketingGoody.Select(x => x.SkuId).ToList();
                //查询所有库存
                var allSkus = await _skuRepository.Where(x => allMarketingSkuIds.Contains(x.Id))
                    .ToListAsync().ConfigureAwait(false);

                // One DTO is built for every promotion on the page, in the sorted order, so items
                // keeps the page order.
                foreach (var item in data)
                {
                    //获取当前活动商品ids
                    var skuIds = allMarketingGoody.Where(x => x.MarketingId == item.Id).Select(sku => sku.SkuId).ToList();
                    // Each SKU row is summed once even when the same SkuId appears in several
                    // activity entries; SKUs with SpuStock 5 and 7 give a TotalStock of 12.
                    decimal TotalStock = allSkus.Where(sku => skuIds.Contains(sku.Id)).Sum(x => x.SpuStock);

                    // The fourth constructor argument is the request's Type, while the third is
                    // the row's own Type.
                    ShopMarketingPageResponseDto marketingDto = new(item.Id, item.AppId, item.Type, input.Type, item.Title, item.Status, item.CreationTime, item.StartTime, item.EndTime, TotalStock);

                    // Only membership promotions get a LevelName; every other type leaves it at
                    // the DTO's default.
                    if (input.ConditionType == ShopMarketingType.ShopMembership)
                    {
                        // The user levels are loaded again for every promotion in the loop,
                        // filtered by that promotion's AppId without tracking.
                        var userLevels = await _userLevelsRepository.GetListAsync(x => x.AppId == item.AppId, false).ConfigureAwait(false);
                        // AnalysisConfig turns the stored Config JSON into an ExpandoObject; its
                        // exceptions are not caught in this method and reach the caller.
                        dynamic content = AnalysisConfig(item.Config);
                        // When ToJson does not give back a JsonNode, the null-conditional leaves
                        // jsonNodes null and the promotion keeps no LevelName.
                        var jsonNodes = (JsonHelper.ToJson(content) as JsonNode)?.HierarchyHandle();

                        // LevelName is filled only when the app has at least one Level2 level with
                        // Display status; otherwise membership promotions keep no level text.
                        if (jsonNodes != null && userLevels != null && userLevels.Count > 0 && userLevels.Any(x => x.Type == ShopUserLevelType.Level2 && x.Status == Status.Display))
                        {
                            //查询参加营销活动会员等级类型
                            var joinLevelNode = jsonNodes.FirstOrDefault(x => x.Keypath.ToUpper() == "JOINLEVELTYPE")?.Value;
                            // joinLevelNode is the first node whose upper-cased Keypath equals
                            // JOINLEVELTYPE, so any casing of that key matches; a missing or empty
                            // value leaves LevelName unset.
                            if (!joinLevelNode.IsNullOrEmpty())
                            {
                                // The node value is cast to string and parsed as a JSON integer
                                // array, so a value such as [1,2] gives the list 1 and 2.
                                List<int> joinLevels = JsonHelper.ToJsonObject<List<int>>((string)joinLevelNode);
                                // A join list that contains 999 gets the fixed label 全部会员 instead
                                // of a list of level names.
                                if (joinLevels.Contains(999))
                                {
                                    marketingDto.LevelName = "全部会员";
                                }
                                else
                                {
                                    List<string> levelNames = [];
                                    // Keeps the app's levels whose numeric Type appears in
                                    // joinLevels; ids with no matching level simply add no name.
                                    List<UserLevels> result1 = [.. userLevels.Where(x => joinLevels.Contains((int)x.Type))];
                                    result1.ForEach(x => levelNames.Add(x.Name));
                                    // Drops the exact name 普通会员 from the list; names A, 普通会员 and B
                                    // become A and B.
                                    levelNames = levelNames.Count > 0 && levelNames.Contains("普通会员") ? levelNames.Where(x => { return x != "普通会员"; }).ToList() : levelNames;
                                    // The remaining names are joined with commas, so A and B give
                                    // "A,B"; an empty list gives an empty label.
                                    marketingDto.LevelName = levelNames.Join(',');
                                }
                            }
                        }
                    }
                    // The DTO is added inside the goods block, so it reaches the shared items list
                    // and the result.
                    items.Add(marketingDto);
                }
            }
        }

        // Returns the wrapper created at the start, whose Items is the filled list and whose
        // TotalCount came from the unpaged count.
        return result;
    }

    /// <summary>
    /// 获取营销工具详情
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<ShopMarketingDetailDto> GetMarketingDetailFunctionAsync(Guid id)
    {
        // A blank detail is kept only so that a missing promotion can return a copy of it with
        // Result false.
        var result = new ShopMarketingDetailDto();

        var marketing = await _marketingRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
        if (marketing == null)
        {
            // ShopMarketingDetailDto is a record, so the with expression returns a copy with
            // Result false and no Marketing.
            return result with { Result = false };
        }
        // The Config JSON is parsed before any goods handling; the parsed object is placed under
        // Setting in the returned config JSON.
        var config = AnalysisConfig(marketing.Config);

        // The mapped DTO is taken before the goods loop, so a later SetGoodsJoinType call reaches
        // the caller only through the config JSON built at the end.
        ShopMarketingCreateDto dto = MapperHelper.Map<Marketing, ShopMarketingCreateDto>(marketing);
        // The end time is formatted with its own date and 23:59:59 and parsed back, so an end at
        // 10:30 on a day becomes 23:59:59 on that day; the parse uses the current culture.
        dto.EndTime = Convert.ToDateTime(dto.EndTime.ToString("yyyy-MM-dd 23:59:59"));
        // Promotions that include all goods have no activity entries to load, so the goods and SKU
        // limit handling runs only for Part.
        if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.Part)
        {
            List<MarketingActivityGoods> activityGoods = await _marketingActivityGoodsRepository.Where(x => x.MarketingId == id).ToListAsync().ConfigureAwait(false);
            // Only package-price and seckill promotions copy per-item purchase limits; every other
            // type leaves the loaded goods and SKUs untouched.
            switch (marketing.Type)
            {
                case ShopMarketingType.PackagePrice:
                case ShopMarketingType.Seckill:
                    // Goods-typed entries are matched to goods rows by GoodsId; several entries
                    // with the same GoodsId give only the first one's limit.
                    var ggs = activityGoods.Where(x => x.GoodType == ShopMarketingGoodType.Goods);
                    if (ggs != null && ggs.Any())
                    {
                        var goodIds = ggs.Select(x => x.GoodsId).Distinct().ToList();
                        // Distinct goods ids are fetched in one query, so a goods row listed twice
                        // is loaded once.
                        var goods = await _goodsRepository.Where(x => goodIds.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
                        if (goods != null && goods.Count > 0)
                        {
                            goods.ForEach(x =>
                             {
                                 var ag = ggs.FirstOrDefault(ag => ag.GoodsId == x.Id);
                                 if (ag != null)
                                 {
                                     // SetPropertyValue writes the entry's GoodsLimit into the
                                     // goods row's AdditionalInfo under the SecKillGoodsLimit key.
                                     x.AdditionalInfo = SetPropertyValue(x.AdditionalInfo, GoodsConsts.CommonGoods.SecKillGoodsLimit, ag.GoodsLimit);
                                 }
                             });
                        }
                        else
                        {
                            // When none of the goods ids match a goods row, the loaded promotion
                            // is switched to All, and the config JSON then reports All instead of
                            // Part.
                            marketing.SetGoodsJoinType(ShopMarketingGoodsJoinType.All);
                        }
                    }
                    // SKU-typed entries go through the same steps as the goods entries, matched by
                    // SkuId against SKU rows.
                    var skus = activityGoods.Where(x => x.GoodType == ShopMarketingGoodType.Sku);
                    if (skus != null && skus.Any())
                    {
                        var skuIds = skus.Select(x => x.SkuId).Distinct().ToList();
                        var skuList = await _skuRepository.Where(x => skuIds.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
                        if (skuList != null && skuList.Count > 0)
                        {
                            skuList.ForEach(x =>
                            {
                                var ag = skus.FirstOrDefault(ag => ag.SkuId == x.Id);
                                if (ag != null)
                                {
                                    // The SKU row's AdditionalInfo gets the matching entry's
                                    // GoodsLimit under the same SecKillGoodsLimit key as goods
                                    // rows.
                                    x.AdditionalInfo = SetPropertyValue(x.AdditionalInfo, GoodsConsts.CommonGoods.SecKillGoodsLimit, ag.GoodsLimit);
                                }
                            });
                        }
                        else
                        {
                            // No SKU row found for the SKU entries also switches the join type to
                            // All, even when goods rows were found above.
                            marketing.SetGoodsJoinType(ShopMarketingGoodsJoinType.All);
                        }
                    }
                    break;
                default: break;
            }
        }

        // Builds the Config string the caller sees: SiteIds joined by semicolons, so sites a and b
        // give "a;b", the two flags as "1" or "0", and the parsed setting under Setting.
        dto.Config = JsonConvert.SerializeObject(new { marketing.GoodsJoinType, marketing.DiscountType, SiteIds = marketing.SiteIds.Join(';'), ShowOriginGoodsPrice = marketing.ShowOriginGoodsPrice ? "1" : "0", ShowOrderPromotionTip = marketing.ShowOrderPromotionTip ? "1" : "0", Setting = config });

        // Returns a fresh detail object with Result true instead of modifying the empty one
        // created at the start.
        return new ShopMarketingDetailDto
        {
            Result = true,
            Marketing = dto
        };
    }

    /// <summary>
    /// 添加营销活动
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<ShopMarketingCreateUpdateResponseDto> AddMarketingFunctionAsync(ShopMarketingCreateDto input)
    {
        // The response stays as newly created unless the insert succeeds, so every early exit and
        // caught exception returns it with Result not set to true.
        ShopMarketingCreateUpdateResponseDto response = new();

        try
        {
            // A start after the end returns before anything is created; equal start and end times
            // pass this check.
            if (input.StartTime > input.EndTime)
            {
                return response;
            }
            // New promotions are always created as Pending whatever the caller sends; they are
            // shown later through the update or status endpoints.
            var entityMarketing = await _marketingManager.CreateAsync(input.AppId,
                input.Title,
                input.StartTime,
                input.EndTime,
                input.Type,
                input.DiscountType,
                input.GoodsJoinType,
                input.ShowOriginGoodsPrice,
                input.SiteIds,
                input.ShowOrderPromotionTip,
                status: Status.Pending,
                config: input.Config).ConfigureAwait(false);

            // The property pattern matches only a non-null list with at least one entry, so a null
            // or empty list skips the goods handling and the join call.
            if (input.MarketingGoodsSku is { Count: > 0 })
            {
                // skuIds starts as the same list object as input.MarketingGoodsSku; the filters
                // below replace it with new lists instead of removing items from it.
                List<(ShopMarketingGoodType goodType, Guid putGoodId, Guid skuId, int goodsLimitNum)> skuIds = input.MarketingGoodsSku;
                switch (entityMarketing.Type)
                {
                    case ShopMarketingType.PackagePrice:
                    case ShopMarketingType.Seckill:
                        // The goods branch runs only for package-price and seckill promotions;
                        // other types pass the entries to the entity unchanged.
                        var ggs = input.MarketingGoodsSku.Where(x => x.goodType == ShopMarketingGoodType.Goods);
                        if (ggs != null && ggs.Any())
                        {
                            // Goods entries carry the goods id in putGoodId, and that id is used
                            // to load the goods rows.
                            var goodIds = ggs.Select(x => x.putGoodId).Distinct().ToList();
                            var goods = await _goodsRepository.Where(x => goodIds.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
                            if (goods != null && goods.Count > 0)
                            {
                                goods.ForEach(x =>
                                {
                                    // Collects the Goods-typed index of the goods id plus the
                                    // Sku-typed index of each of its SKU ids; an entry belongs to
                                    // this goods row when its skuId field equals any of them.
                                    var subIds = new List<Guid>() { ShopMarketingGoodType.Goods.GetGoodIndex(x.Id) };
                                    // This SKU query runs synchronously, once for every goods row
                                    // found.
                                    var skus = _goodsSkuRepository.Where(xy => xy.GoodsId == x.Id).ToList();
                                    if (skus != null && skus.Any())
                                    {
                                        subIds.AddRange(skus.Select(s => ShopMarketingGoodType.Sku.GetGoodIndex(s.Id)).ToList());
                                    }
                                    // FirstOrDefault on value tuples returns the default tuple
                                    // when nothing matches, and the default comparison below skips
                                    // that case.
                                    var ag = ggs.FirstOrDefault(ag => subIds.Contains(ag.skuId));
                                    if (ag != default)
                                    {
                                        // The matched entry's goodsLimitNum is written into the
                                        // goods row's AdditionalInfo under SecKillGoodsLimit.
                                        x.AdditionalInfo = SetPropertyValue(x.AdditionalInfo, GoodsConsts.CommonGoods.SecKillGoodsLimit, ag.goodsLimitNum);
                                    }
                                });
                            }
                            else
                            {
                                // When no goods row exists for any goods entry, those entries are
                                // dropped, the promotion is switched to All and the input list is
                                // replaced, so the SKU step sees the shorter list.
                                skuIds = [.. skuIds.Where(x => x.goodType != ShopMarketingGoodType.Goods)];
                                entityMarketing.SetGoodsJoinType(ShopMarketingGoodsJoinType.All);
                                input.MarketingGoodsSku = skuIds;
                            }
                        }
                        // Reads input.MarketingGoodsSku again, so any list replaced in the goods
                        // step is the one used here.
                        var skus = input.MarketingGoodsSku.Where(x => x.goodType == ShopMarketingGoodType.Sku);
                        if (skus != null && skus.Any())
                        {
                            // SKU entries are matched to SKU rows by skuId, and distinct ids are
                            // fetched in one query.
                            var skuids = skus.Select(x => x.skuId).Distinct().ToList();
                            var skuList = await _skuRepository.Where(x => skuids.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
                            if (skuList != null && skuList.Count > 0)
                            {
                                skuList.ForEach(x =>
                                {
                                    var ag = skus.FirstOrDefault(ag => ag.skuId == x.Id);
                                    if (ag != default)
                                    {
                                        x.AdditionalInfo = SetPropertyValue(x.AdditionalInfo, GoodsConsts.CommonGoods.SecKillGoodsLimit, ag.goodsLimitNum);
                                    }
                                });
                            }
                            else
                            {
                                // Filters skuIds, which may already be the filtered list, so
                                // removals add up: two goods and three SKU entries, none of them
                                // found, leave an empty list.
                                skuIds = [.. skuIds.Where(x => x.goodType != ShopMarketingGoodType.Sku)];
                                entityMarketing.SetGoodsJoinType(ShopMarketingGoodsJoinType.All);
                                input.MarketingGoodsSku = skuIds;
                            }
                        }
                        break;
                    default: break;
                }
                // The entity receives the input list as it stands after any filtering above.
                entityMarketing.MarketingActivityGoodsJoin(input.MarketingGoodsSku);
            }

            // The new promotion is inserted in the unit of work, so it is committed together with
            // any AdditionalInfo changes made above.
            await _marketingRepository.InsertAsync(entityMarketing);

            response.Result = true;
        }
        catch (Exception e)
        {
            // Any exception is logged and the response is returned with Result not set to true;
            // the exception is not rethrown to the caller.
            _logger.LogError(e, "添加营销活动出现异常！");
        }
        return response;
    }

    /// <summary>
    /// 更新营销活动
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<ShopMarketingCreateUpdateResponseDto> UpdateMarketingFunctionAsync(Guid id, ShopMarketingUpdateDto input)
    {
        // The same response object is returned on every exit; early returns differ only in Result
        // and Message.
        ShopMarketingCreateUpdateResponseDto response = new();
        try
        {
            var marketing = await _marketingRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
            if (marketing == null)
            {
                // An unknown id returns without a message and with Result not set to true.
                return response;
            }

            // The stored activity entries are read before anything changes, so the overlap checks
            // further down compare against the promotion's saved goods.
            var existMarketingGoodsSku = await _marketingActivityGoodsRepository.Where(x => x.MarketingId == marketing.Id).ToListAsync().ConfigureAwait(false);
            // A type change is refused but reported with Result true, so callers have to read
            // Message to see that nothing was saved.
            if (marketing.Type != input.Type)
            {
                response.Result = true;
                response.Message = "活动类型与原发布类型不一致";
                return response;
            }
            // Switching to Display is refused when the stored window and the requested window do
            // not meet; a stored start at or after the requested end triggers it.
            if (marketing.Status != input.Status && input.Status == Status.Display &&
                (marketing.StartTime >= input.EndTime || marketing.EndTime <= input.StartTime))
            {
                response.Result = true;
                response.Message = "查询到结果已过期或即将生效，请核对日期";
                return response;
            }
            // The promotion's fields are changed before the goods checks, so a later rollback is
            // what undoes them when a check stops the update.
            await _marketingManager.UpdateAsync(marketing,
                input.Title,
                input.StartTime,
                input.EndTime,
                input.DiscountType,
                input.GoodsJoinType,
                input.ShowOriginGoodsPrice,
                input.SiteIds,
                input.ShowOrderPromotionTip,
                status: input.Status,
                config: input.Config).ConfigureAwait(false);

            // 存在参加商品
            if (input.GoodsJoinType == ShopMarketingGoodsJoinType.Part)
            {
                //验证更新的商品Id是否和正在进行的活动有重复
                if (input.MarketingGoodsSku != null && input.MarketingGoodsSku.Count != 0)
                {
                    // The goods and SKU handling below follows the same steps as in the add
                    // method, including the switch to All and the filtered input list when no rows
                    // are found.
                    List<(ShopMarketingGoodType goodType, Guid putGoodId, Guid skuId, int goodsLimitNum)> skuIds = input.MarketingGoodsSku;
                    var ggs = input.MarketingGoodsSku.Where(x => x.goodType == ShopMarketingGoodType.Goods);
                    if (ggs != null && ggs.Any())
                    {
                        var goodIds = ggs.Select(x => x.putGoodId).Distinct().ToList();
                        var goods = await _goodsRepository.Where(x => goodIds.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
                        if (goods != null && goods.Count > 0)
                        {
                            goods.ForEach(x =>
                            {
                                var subIds = new List<Guid>() { ShopMarketingGoodType.Goods.GetGoodIndex(x.Id) };
                                var skus = _goodsSkuRepository.Where(xy => xy.GoodsId == x.Id).ToList();
                                if (skus != null && skus.Any())
                                {
                                    subIds.AddRange(skus.Select(s => ShopMarketingGoodType.Sku.GetGoodIndex(s.Id)).ToList());
                                }
                                var ag = ggs.FirstOrDefault(ag => subIds.Contains(ag.skuId));
                                if (ag != default)
                                {
                                    x.AdditionalInfo = SetPropertyValue(x.AdditionalInfo, GoodsConsts.CommonGoods.SecKillGoodsLimit, ag.goodsLimitNum);
                                }
                            });
                        }
                        else
                        {
                            skuIds = [.. skuIds.Where(x => x.goodType != ShopMarketingGoodType.Goods)];
                            marketing.SetGoodsJoinType(ShopMarketingGoodsJoinType.All);
                            input.MarketingGoodsSku = skuIds;
                        }
                    }
                    var skus = input.MarketingGoodsSku.Where(x => x.goodType == ShopMarketingGoodType.Sku);
                    if (skus != null && skus.Any())
                    {
                        var skuids = skus.Select(x => x.skuId).Distinct().ToList();
                        var skuList = await _skuRepository.Where(x => skuids.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
                        if (skuList != null && skuList.Count > 0)
                        {
                            skuList.ForEach(x =>
                            {
                                var ag = skus.FirstOrDefault(ag => ag.skuId == x.Id);
                                if (ag != default)
                                {
                                    x.AdditionalInfo = SetPropertyValue(x.AdditionalInfo, GoodsConsts.CommonGoods.SecKillGoodsLimit, ag.goodsLimitNum);
                                }
                            });
                        }
                        else
                        {
                            skuIds = [.. skuIds.Where(x => x.goodType != ShopMarketingGoodType.Sku)];
                            marketing.SetGoodsJoinType(ShopMarketingGoodsJoinType.All);
                            input.MarketingGoodsSku = skuIds;
                        }
                    }

                    // Read before the overlap query so the rollback check further down knows
                    // whether a show was requested.
                    var isDisplay = input.Status == Status.Display;
                    // Local server time decides which other promotions count as not yet ended.
                    var dt = DateTime.Now;
                    // Finds other displayed, unfinished promotions whose window overlaps the
                    // requested one; every comparison is strict, so a request of 10 to 20 against
                    // another promotion of 10 to 20 matches none of the four clauses.
                    var validmarketings = await _marketingRepository.Where(x => x.Status == Status.Display && x.Id != marketing.Id && x.EndTime > dt && ((input.EndTime > x.StartTime && input.EndTime < x.EndTime) || (input.StartTime > x.StartTime && input.EndTime < x.EndTime) || (input.StartTime < x.StartTime && input.EndTime > x.EndTime) || (input.StartTime > x.StartTime && input.StartTime < x.EndTime))).ToListAsync().ConfigureAwait(false);
                    if (validmarketings.Count > 0)
                    {
                        var marketingids = validmarketings.Select(x => x.Id).ToList();
                        // Grouping by marketing, goods, SKU and type keeps one activity row for
                        // each distinct combination among the overlapping promotions.
                        var marketingGoodsSkuSet = await _marketingActivityGoodsRepository.Where(x => marketingids.Contains(x.MarketingId)).GroupBy(x => new { x.MarketingId, x.GoodsId, x.SkuId, x.GoodType }).Select(x => x.FirstOrDefault()).ToListAsync().ConfigureAwait(false);
                        if (existMarketingGoodsSku.Count > 0)
                        {
                            // The type of the first stored entry decides whether the stored goods
                            // count as SKU-based.
                            var currentSkuId = existMarketingGoodsSku.Select(x => x.GoodType)?.FirstOrDefault() == ShopMarketingGoodType.Sku;

                            if (currentSkuId)
                            {
                                // AlarmSJ is called whenever the stored entries are SKU-based,
                                // without comparing ids.
                                AlarmSJ();
                            }
                            else
                            {
                                // Flags a stored entry whose SkuId is both in the new list and in
                                // the overlapping promotions' rows.
                                var flag = existMarketingGoodsSku.Any(x => skuIds.Select(y => y.skuId).Contains(x.SkuId) && marketingGoodsSkuSet.Select(y => y.SkuId).Contains(x.SkuId));
                                if (flag) AlarmMC();
                            }
                        }
                        else
                        {
                            // With no stored entries, the first new entry's goodType chooses
                            // between the SKU comparison and the goods comparison.
                            var futureSkuId = skuIds?.FirstOrDefault().goodType == ShopMarketingGoodType.Sku;

                            if (futureSkuId)
                            {
                                // Compares the new skuIds only against SKU-typed rows of the
                                // overlapping promotions.
                                var flag = marketingGoodsSkuSet.Any(x => x.GoodType == ShopMarketingGoodType.Sku && skuIds.Select(y => y.skuId).Contains(x.SkuId));
                                if (flag) AlarmSJ();
                            }
                            else
                            {
                                // Compares the new skuIds only against goods-typed rows, matching
                                // on their SkuId field.
                                var flag = marketingGoodsSkuSet.Any(x => x.GoodType == ShopMarketingGoodType.Goods && skuIds.Select(y => y.skuId).Contains(x.SkuId));
                                if (flag) AlarmMC();
                            }
                        }
                        // When any overlapping promotion exists, a request to display stops here
                        // with Result false after the alarm checks, and what it changed is rolled
                        // back. A request for any other status carries on to the checks below.
                        if (isDisplay)
                        {
                            if (CurrentUnitOfWork != null)
                            {
                                await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                            }
                            return response;
                        }
                    }
                }

                // Runs the overlap check against the updated window; unlike the status endpoint,
                // this path continues whatever code comes back.
                await CheckMarketingGoodSku(marketing.Id, marketing.StartTime, marketing.EndTime, marketing.GoodsJoinType).ConfigureAwait(false);

                // marketing.Status is read after the manager update, so this branch follows the
                // newly stored status.
                if (marketing.Status == Status.Display)
                {
                    //切换正在进行的中活动 存在sku >> 活动商品 一件商品只能参加一个活动
                    if (existMarketingGoodsSku?.FirstOrDefault()?.GoodType == ShopMarketingGoodType.Sku)
                    {
                        // True when any other promotion has an activity row with a non-default
                        // SkuId.
                        var existSKU = await _marketingActivityGoodsRepository.AnyAsync(x => x.MarketingId != marketing.Id && x.SkuId != default!).ConfigureAwait(false);

                        // True when any other promotion already holds one of the new skuIds; a
                        // null input list is treated as empty.
                        var addExistSKU = await _marketingActivityGoodsRepository.AnyAsync(x => x.MarketingId != marketing.Id && (input.MarketingGoodsSku ?? new()).Select(a => a.skuId).Contains(x.SkuId)).ConfigureAwait(false);

                        // All activity rows of every other promotion are loaded into memory for
                        // the id checks and grouping below.
                        var _queryMarketingGoodSku = await _marketingActivityGoodsRepository.Where(x => x.MarketingId != marketing.Id).ToListAsync().ConfigureAwait(false);

                        var existMarketingGoodsSKuIds = new List<Guid>();
                        if (existSKU || addExistSKU)
                        {
                            existMarketingGoodsSKuIds = _queryMarketingGoodSku.Where(x => x.SkuId != default!).Select(x => x.SkuId).Distinct().ToList();
                            var addMarketingGoodsSKuIds = input.MarketingGoodsSku?.Select(x => x.skuId).ToList() ?? [];

                            // Merging happens only when both lists hold more than one id; one
                            // existing SKU against three new ones skips it.
                            var _marketingActivityGoods = existMarketingGoodsSKuIds != default && existMarketingGoodsSKuIds.Count > 1 && addMarketingGoodsSKuIds != default && addMarketingGoodsSKuIds.Count > 1;

                            if (_marketingActivityGoods)
                            {
                                // Adds in-memory entries for the new SKU ids to the stored list so
                                // the manager sees old and new SKUs together.
                                addMarketingGoodsSKuIds.ForEach(x => { existMarketingGoodsSku.Add(new MarketingActivityGoods(marketing.Id, default!, default, x, default!)); });

                                // The manager's returned list replaces the SKU ids that are later
                                // used to narrow the input and to find promotions to close.
                                existMarketingGoodsSKuIds = _marketingActivityGoodsManager.SetExistSkuToMarketingActivity(existMarketingGoodsSku, existMarketingGoodsSKuIds, marketing);
                            }
                        }
                        else
                        {
                            // Lists the SkuId and owning promotion of other promotions' SKU rows,
                            // synchronously.
                            var listSku = _marketingActivityGoodsRepository.Where(x => x.SkuId != default! && x.MarketingId != marketing.Id).Select(x => new { marketingId=x.MarketingId,x.SkuId}).ToList();
                            if(listSku != null && listSku.Count > 0)
                            {
                                // Throws when a listed row belongs to a promotion that has not
                                // ended and starts before this one ends; the catch below rolls
                                // back and returns the message.
                                if(listSku.Any(x=>_marketingRepository.Any(m=>m.Id == x.marketingId&&m.EndTime>DateTime.Now && marketing.EndTime > m.StartTime)))
                                    throw new AbpException("已经存在进行SKU商品重复参加活动。");
                            }
                        }
                        // Keeps only new entries whose SKU id is in the conflicting id list.
                        var input_MarketingGoodsSKu = input.MarketingGoodsSku?.Where(x => existMarketingGoodsSKuIds.Contains(x.skuId));
                        if (input_MarketingGoodsSKu != default && input_MarketingGoodsSKu.Any())
                        {
                            // Groups the other promotions' rows by promotion so that each
                            // conflicting promotion is closed once.
                            var v = _queryMarketingGoodSku.GroupBy(x => x.MarketingId);

                            foreach (var item in v)
                            {
                                var allSku = item.Select(x => x.SkuId);
                                var mj = allSku.Where(x => existMarketingGoodsSKuIds.Contains(x));
                                if (mj != default && mj.Any())
                                {
                                    // GetAsync throws when the promotion row is missing, and that
                                    // sends the whole update to the catch block and its rollback.
                                    var closeMarketing = await _marketingRepository.GetAsync(item.Key);
                                    // Other promotions holding any conflicting SKU are set to
                                    // Close through the manager and saved.
                                    await _marketingManager.UpdateStatusAsync(closeMarketing, Status.Close).ConfigureAwait(false);
                                    await _marketingRepository.UpdateAsync(closeMarketing);
                                }
                            }
                            // The input is narrowed to the conflicting entries; new SKUs s1, s2,
                            // s3 against conflicting ids s2, s3, s9 leave s2 and s3 to be saved.
                            input.MarketingGoodsSku = input_MarketingGoodsSKu.ToList();
                        }
                    }
                }
                else
                {
                    // When not displayed, finds rows of other promotions that hold one of the new
                    // skuIds.
                    var _queryMarketingGoodSku = await _marketingActivityGoodsRepository.Where(x => x.MarketingId != marketing.Id && (input.MarketingGoodsSku ?? new()).Select(a => a.skuId).Contains(x.SkuId)).ToListAsync().ConfigureAwait(false);

                    var MarketingIds = _queryMarketingGoodSku.Select(x => x.MarketingId).Distinct();

                    // Overlap here is strict; a promotion that ends exactly when this one starts
                    // is not closed.
                    var marketingList = _marketingRepository.Where(x => MarketingIds!.Contains(x.Id) && x.StartTime < marketing.EndTime && x.EndTime > marketing.StartTime);

                    if (marketingList.Any())
                    {
                        // Each overlapping promotion that shares a new SKU is set to Close and
                        // saved in this unit of work.
                        foreach (var item in marketingList)
                        {
                            await _marketingManager.UpdateStatusAsync(item, Status.Close).ConfigureAwait(false);
                            await _marketingRepository.UpdateAsync(item);
                        }
                    }
                }
            }

            // Saves the final goods list: narrowed or filtered above for Part promotions, or
            // passed as sent for any other join type.
            await _marketingManager.UpdateMarketingGoodsSkuAsync(marketing.Id, input.Type, input.MarketingGoodsSku).ConfigureAwait(false);

            // The promotion entity, including any switch to All, is written last, after the goods
            // list.
            await _marketingRepository.UpdateAsync(marketing);

            // Result true is set only once every step above has finished without an exception.
            response.Result = true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "更新营销活动出现异常！");
            // Exceptions, including the AbpException above, return Result false with the exception
            // message, and what the update changed is rolled back.
            if (CurrentUnitOfWork != null)
            {
                await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
            }
            return response with { Message = e.Message };
        }
        return response;
    }


    /// <summary>
    /// 更新营销状态
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<ShopMarketingCreateUpdateResponseDto> UpdateMarketingStatusFunctionAsync(Guid id, ShopMarketingStatusUpdateDto input)
    {
        // Early returns leave Result not set to true; reaching the end sets it to true.
        ShopMarketingCreateUpdateResponseDto response = new();
        try
        {
            var marketing = await _marketingRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
            if (marketing == null)
            {
                // An unknown id returns without any message.
                return response;
            }
            // Asking for the current status changes nothing but still reports success.
            if (marketing.Status != input.Status)
            {
                if (input.Status == Status.Display)
                {
                    // Showing is allowed only while the current time lies within the promotion
                    // window, both ends inclusive.
                    if (marketing.StartTime <= DateTime.Now && marketing.EndTime >= DateTime.Now)
                    {
                        // Code 1 or 2 from the check stops the change, and only 0 lets it go
                        // ahead; both stops return the response without a message.
                        var checkFlag = await CheckMarketingGoodSku(id, marketing.StartTime, marketing.EndTime, marketing.GoodsJoinType).ConfigureAwait(false);
                        if (checkFlag == 1) return response;
                        if (checkFlag == 2)
                        {
                            return response;
                        }
                    }
                    else
                    {
                        // A promotion outside its window, whether not started or already ended,
                        // cannot be switched to Display.
                        return response;
                    }
                }
                // Any other target status, such as Close, skips the window and goods checks.
                await _marketingManager.UpdateStatusAsync(marketing, input.Status).ConfigureAwait(false);
                await _marketingRepository.UpdateAsync(marketing).ConfigureAwait(false);
            }
            // A new response object with Result true replaces the earlier one.
            response = new() { Result = true };
        }
        catch (Exception e)
        {
            // Exceptions are logged, and the response goes back with Result not set to true.
            _logger.LogError(e, "更新营销活动状态异常！");
        }
        return response;
    }


    /// <summary>
    /// 校验该活动商品是否在其他活动中
    /// </summary>
    /// <param name="marketingStartTime"></param>
    /// <param name="marketingEndTime"></param>
    /// <param name="MarketingId"></param>
    /// <param name="goodsJoinType"></param>
    /// <returns></returns>
    private async Task<int> CheckMarketingGoodSku(Guid MarketingId, DateTime marketingStartTime, DateTime marketingEndTime, ShopMarketingGoodsJoinType goodsJoinType)
    {
        // Returns 0 when no conflict is found, 1 when another displayed promotion overlaps it and
        // 2 when its own Part entries match no SKU row; an exception is logged and also returns 0.
        int result = 0;
        try
        {
            //获取该活动全部的商品sku信息
            var marketingGoodsSkuList = await _marketingActivityGoodsRepository.GetListAsync(x => x.MarketingId == MarketingId).ConfigureAwait(false);
            // Every entry's SkuId is collected, including the goods-typed ones.
            var marketingGoodsSkuIds = marketingGoodsSkuList.Select(x => x.SkuId).ToList();

            var InProgressMarketingGoodsList = new List<MarketingActivityGoods>();

            //查询正在进行中的活动
            var InProgressMarketingList = await _marketingRepository.GetListAsync(x => x.Status == Status.Display && x.EndTime > DateTime.Now
                && x.StartTime <= marketingEndTime && x.EndTime >= marketingStartTime && x.Id != MarketingId
                ).ConfigureAwait(false);

            // The query above keeps displayed, unfinished promotions other than this one whose
            // window meets this one, ends included; one ending exactly at this start counts.
            if (InProgressMarketingList.Count > 0)
            {
                var InProgressMarketingIds = InProgressMarketingList.Select(x => x.Id).ToList();
                InProgressMarketingGoodsList = await _marketingActivityGoodsRepository.GetListAsync(x => InProgressMarketingIds.Contains(x.MarketingId)).ConfigureAwait(false);
            }

            // The loop returns on the first conflict it meets, so the order of the list decides
            // nothing beyond which conflict ends it.
            if (InProgressMarketingList.Any())
            {
                foreach (var InProgressMarketing in InProgressMarketingList)
                {
                    //配置了不允许重复商品参加活动通过时间判断即可返回
                    if (InProgressMarketing.GoodsJoinType == ShopMarketingGoodsJoinType.All)
                    {
                        // A promotion open to all goods blocks any promotion whose window overlaps
                        // it, whatever goods either one holds.
                        return 1;
                    }

                    if (InProgressMarketing.GoodsJoinType == ShopMarketingGoodsJoinType.Part)
                    {
                        // For a Part promotion there is a conflict only when it holds one of this
                        // promotion's SkuIds.
                        var InProgressMarketingGoods = InProgressMarketingGoodsList.Where(x => x.MarketingId == InProgressMarketing.Id && marketingGoodsSkuIds.Contains(x.SkuId)).ToList();
                        if (InProgressMarketingGoods.Any())
                        {
                            return 1;
                        }
                    }
                }
            }

            // Code 2 is returned when none of the entries' SkuIds match a SKU row, which includes
            // a Part promotion with no entries at all.
            if (goodsJoinType == ShopMarketingGoodsJoinType.Part)
            {
                var partMarketingGoodsSkuList = marketingGoodsSkuList.Where(x => x.GoodType == ShopMarketingGoodType.Sku);
                var partSkuIds = partMarketingGoodsSkuList.Select(x => x.SkuId).ToList();
                var shopGoodsSku = await _skuRepository.GetListAsync(x => marketingGoodsSkuIds.Contains(x.Id)).ConfigureAwait(false);
                if (!shopGoodsSku.Any())
                {
                    return 2;
                }
            }
        }
        catch (Exception e)
        {
            // An error is logged and the method still returns 0, so callers go on as if there were
            // no conflict.
            _logger.LogError(e, "校验该活动商品是否在其他活动中异常！");
        }

        return result;
    }

    /// <summary>
    /// 添加营销配置
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<ShopMarketingConfigCreateUpdateResponseDto> AddMarketingConfigFunctionAsync(ShopMarketingConfigCreateDto input)
    {
        // Result is set to true only after the insert; any failure leaves it unset.
        ShopMarketingConfigCreateUpdateResponseDto response = new();

        try
        {
            // The manager builds the config entity from title, type, app id and config text, and
            // the repository stores it in this unit of work.
            var entityMarketing = await _marketingConfigManager.CreateAsync(input.Title, input.Type, input.AppId, input.Config);

            await _marketingConfigRepository.InsertAsync(entityMarketing);

            response.Result = true;
        }
        catch (Exception e)
        {
            // Exceptions are logged and not rethrown, so the caller sees only a response with
            // Result not set to true.
            _logger.LogError(e, "添加营销配置出现异常！");
        }
        return response;
    }

    /// <summary>
    /// 更新营销配置
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<ShopMarketingConfigCreateUpdateResponseDto> UpdateMarketingConfigFunctionAsync(Guid id, ShopMarketingConfigUpdateDto input)
    {
        ShopMarketingConfigCreateUpdateResponseDto response = new();
        try
        {
            // An unknown id returns without changing anything and with Result not set to true.
            var MarketingConfig = await _marketingConfigRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
            if (MarketingConfig == null)
            {
                return response;
            }

            // Title and config text change on the loaded entity; it is written after the linked
            // promotions.
            await _marketingConfigManager.UpdateAsync(MarketingConfig, input.Title, input.Config);

            // The linked promotions from input are updated before the config, within the same unit
            // of work; only promotions stored under this config are written.
            var linkedIds = await _marketingRepository.Where(x => x.ConfigId == id).Select(x => x.Id).ToListAsync().ConfigureAwait(false);
            await _marketingRepository.UpdateAsync(input.UpdateMarketings.Where(x => x.ConfigId == id && linkedIds.Contains(x.Id)).ToList()).ConfigureAwait(false);

            // The config row is updated after the linked promotions, within the same unit of work.
            await _marketingConfigRepository.UpdateAsync(MarketingConfig);

            response.Result = true;

            // The message depends only on the status sent in the request; statuses other than
            // Close and Display leave Message unset.
            if (input.Status == Status.Close)
            {
                response.Message = "保存成功,当前有活动关联该配置，请先更改活动状态";
            }

            if (input.Status == Status.Display)
            {
                response.Message = "保存成功,请您到活动的详情页发布";
            }
        }
        catch (Exception e)
        {
            // Exceptions are logged without a rollback call, unlike the promotion update path.
            _logger.LogError(e, "更新营销配置出现异常！");
        }
        return response;
    }


    /// <summary>
    /// 获取营销工具配置列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<PagedResultDto<ShopMarketingConfigPageResponseDto>> GetMarketingConfigPageFunctionAsync(ShopMarketingConfigPageRequestDto input)
    {

        // As in the promotion list, the result wraps this list instance, and DTOs are added to it
        // further down.
        var items = new List<ShopMarketingConfigPageResponseDto>();
        var result = new PagedResultDto<ShopMarketingConfigPageResponseDto>(0, items);

        // Starts from FilterConditionExpressionBuilder<MarketingConfig>.True() and adds each
        // filter with And, so the query gets one combined predicate.
        Expression<Func<MarketingConfig, bool>> condition = FilterConditionExpressionBuilder<MarketingConfig>.True();

        if (input.ConditionType != ShopMarketingType.None)
        {
            condition = condition.And(x => x.Type == input.ConditionType);
        }

        if (!string.IsNullOrWhiteSpace(input.Title))
        {
            condition = condition.And(x => x.Title.Contains(input.Title));
        }

        // The local function appends the status filter only when at least one status is given.
        founc();
        void founc()
        {
            if (input.Status.Count > 0)
            {
                condition = condition.And(x => input.Status.Contains(x.Status));
            }
        }

        // Newest configs come first, and paging follows this order.
        var marketingConfigList = _marketingConfigRepository.Where(condition)
                        .OrderByDescending(x => x.CreationTime);

        // The count runs synchronously before paging, so TotalCount covers every matching config.
        result.TotalCount = marketingConfigList?.Count() ?? 0;

        // Skip and Take run in the query, and ToList is synchronous.
        var marketingConfigDataList = marketingConfigList?.PageBy(input.SkipCount, input.MaxResultCount)?.ToList() ?? [];

        // An empty page returns the count with no items and skips the promotion lookup.
        if (marketingConfigDataList == default || marketingConfigDataList.Count == 0)
        {
            return result;
        }

        //配置Ids
        var configIds = marketingConfigDataList.Select(x => x.Id).ToList();

        //根据配置list获得对应的营销list
        var marketingDataList = await _marketingRepository.Where(x => configIds.Contains(x.ConfigId)).ToListAsync().ConfigureAwait(false);

        // Each config receives the promotions whose ConfigId equals its id; promotions linked to
        // configs not on this page are not loaded.
        foreach (var marketingConfig in marketingConfigDataList)
        {
            var marketings = marketingDataList.Count > 0 ? marketingDataList.Where(x => x.ConfigId == marketingConfig.Id).ToList() : [];
            // Promotions are passed as entities, together with the config's raw Config text.
            ShopMarketingConfigPageResponseDto marketingDto = new(marketingConfig.Id, marketingConfig.AppId, marketingConfig.Type, marketingConfig.Title, marketingConfig.Status, marketingConfig.CreationTime, marketings, marketingConfig.Config);
            items.Add(marketingDto);
        }

        return result;
    }

    /// <summary>
    /// 获取营销工具配置详情信息
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<ShopMarketingConfigDetailDto> GetMarketingConfigDetailFunctionAsync(Guid id)
    {
        var response = new ShopMarketingConfigDetailDto();
        try
        {
            // A missing config returns an empty detail object instead of throwing.
            var marketingConfig = await _marketingConfigRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
            if (marketingConfig == null)
            {
                return response;
            }

            // ABP's ObjectMapper maps the whole entity to the detail DTO.
            response = ObjectMapper.Map<MarketingConfig, ShopMarketingConfigDetailDto>(marketingConfig);
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取营销工具详情信息出现异常！");
            // Unlike the other methods, errors here are logged and rethrown to the caller.
            throw;
        }
    }

    #region 其他方法

    /// <summary>
    /// 获取配置Json
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="t"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    private async Task<string> GetJsonConfig<T>(T t, ShopMarketingType type) where T : class
    {
        // Chooses the config DTO type from the promotion type and the input DTO type; any other
        // promotion type or input type gives an empty string.
        switch (type)
        {
            // 限时购
            case ShopMarketingType.LimitedTimePurchase:
                return t is ShopMarketingCreateDto createInput ? await DoJsonInfo<ShopMarketingTimeLimitConfigDto, ShopMarketingCreateDto>(createInput).ConfigureAwait(false) :
                    t is ShopMarketingUpdateDto updateInput ? await DoJsonInfo<ShopMarketingTimeLimitConfigDto, ShopMarketingUpdateDto>(updateInput).ConfigureAwait(false) : Task.FromResult(string.Empty).GetAwaiter().GetResult();
            // 秒杀
            case ShopMarketingType.Seckill:
                return t is ShopMarketingCreateDto seckillInput ? await DoJsonInfo<ShopMarketingSeckillConfigDto, ShopMarketingCreateDto>(seckillInput).ConfigureAwait(false) :
                    t is ShopMarketingUpdateDto seckillUpdateInput ? await DoJsonInfo<ShopMarketingSeckillConfigDto, ShopMarketingUpdateDto>(seckillUpdateInput).ConfigureAwait(false) : Task.FromResult(string.Empty).GetAwaiter().GetResult();
            // 拼团
            case ShopMarketingType.Group:
                return t is ShopMarketingCreateDto groupInput ? await DoJsonInfo<ShopMarketingGroupByConfigDto, ShopMarketingCreateDto>(groupInput).ConfigureAwait(false) :
                    t is ShopMarketingUpdateDto groupUpdateInput ? await DoJsonInfo<ShopMarketingGroupByConfigDto, ShopMarketingUpdateDto>(groupUpdateInput).ConfigureAwait(false) : Task.FromResult(string.Empty).GetAwaiter().GetResult();
            // 组合套装
            case ShopMarketingType.PackagePrice:
                return t is ShopMarketingCreateDto creatInput ? await DoJsonInfo<ShopMarketingPackagePriceConfigDto, ShopMarketingCreateDto>(creatInput).ConfigureAwait(false) :
                    t is ShopMarketingUpdateDto packageUpdateInput ? await DoJsonInfo<ShopMarketingPackagePriceConfigDto, ShopMarketingUpdateDto>(packageUpdateInput).ConfigureAwait(false) : Task.FromResult(string.Empty).GetAwaiter().GetResult();
            // 第N件折扣
            case ShopMarketingType.NthDiscount:
                return t is ShopMarketingCreateDto nthInput ? await DoJsonInfo<ShopMarketingNthDiscountConfigDto, ShopMarketingCreateDto>(nthInput).ConfigureAwait(false) :
                    t is ShopMarketingUpdateDto nthUpdateInput ? await DoJsonInfo<ShopMarketingNthDiscountConfigDto, ShopMarketingUpdateDto>(nthUpdateInput).ConfigureAwait(false) : Task.FromResult(string.Empty).GetAwaiter().GetResult();
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// 序列化配置信息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="V"></typeparam>
    /// <param name="v"></param>
    /// <returns></returns>
    private async Task<string> DoJsonInfo<T, V>(V v) where T : class where V : class
    {
        // config holds default(T), which for a class type is null, and that value goes to
        // CheckConfig and then to JsonHelper.SerializeObject.
        T config = default;
        await CheckConfig(config).ConfigureAwait(false);
        return JsonHelper.SerializeObject(config);
    }

    /// <summary>
    /// 校验配置信息是否重复
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="t"></param>
    /// <returns></returns>
    private static Task CheckConfig<T>(T t) where T : class
    {
        // Each condition pairs a typeof check with a type pattern and an Enum.IsDefined test on
        // that DTO's enum field.
        if (typeof(T) == typeof(ShopMarketingTimeLimitConfigDto) && t is ShopMarketingTimeLimitConfigDto limitedTimePurchase && !System.Enum.IsDefined(typeof(TimeLimitExceedBuyType), limitedTimePurchase.ExceedBuyType))
        {

        }
        else if (typeof(T) == typeof(ShopMarketingSeckillConfigDto) && t is ShopMarketingSeckillConfigDto seckill && !System.Enum.IsDefined(typeof(TimeLimitExceedBuyType), seckill.ExceedBuyType))
        {

        }
        else if (typeof(T) == typeof(ShopMarketingNthDiscountConfigDto) && t is ShopMarketingNthDiscountConfigDto nthDiscount && !System.Enum.IsDefined(typeof(ShopMarketingNthDiscountType), nthDiscount.DiscountType))
        {

        }
        // Completes synchronously whichever branch matches.
        return Task.CompletedTask;
    }

    /// <summary>
    /// 解析 配置使其
    /// </summary>
    /// <param name="config"></param>
    /// <returns></returns>
    private static System.Dynamic.ExpandoObject AnalysisConfig(string config)
    {
        // Json.NET throws ArgumentNullException for a null string; for JSON object text the result
        // is a JObject.
        var dyConfig = JsonConvert.DeserializeObject(config);
        if (dyConfig != default)
        {
            // JObject.FromObject accepts only object content, so a JSON array or scalar config
            // throws here.
            JObject jsConfig = JObject.FromObject(dyConfig);
            System.Dynamic.ExpandoObject expando = new();
            // GetKeyValueFromJson fills the empty ExpandoObject from the JObject's content.
            GetKeyValueFromJson(jsConfig, expando);
            return expando;
        }
        else return default;
    }

    #endregion
}
