/*
 * Answers public read-only queries for shop marketing. It lists campaigns for a site and channel
 * with a computed status, and suggests up to nine other SKUs from running campaigns for a given
 * SKU. It also pages open group-buy groups for a SKU and details one group-buy with its paid
 * members. Each method loads entities through the injected repositories, maps them with
 * ObjectMapper, and then fills in extra fields by joining further lookups in memory. Apart from
 * the injected dependencies, no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Identity;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Common.Helper.ObjectHelp;
using QuaviNia.XTime.Shop.Goods.Public.Dto;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Application service whose methods each run inside a unit of work; the group-buy and goods
/// methods return an empty DTO instead of propagating exceptions, while the campaign list rethrows
/// them.
/// </summary>
public class ShopMarketingPublicAppService : ApplicationService, IShopMarketingPublicAppService
{
    /// <summary>
    /// Repositories and services injected by the container; each method uses only a subset, and
    /// none of them is reassigned after construction.
    /// </summary>
    private readonly IChannelsRepository _channelRepository;
    private readonly ISitesRepository _sitesRepository;
    private readonly IMarketingRepository _marketingRepository;
    private readonly IUserLevelsRepository _userLevelsRepository;
    private readonly IMarketingActivityGoodsRepository _marketingActivityGoodsRepository;
    private readonly IShopGoodsPublicAppService _shopGoodsPublicAppService;
    private readonly IGoodsSkuRepository _goodsSkuRepository;
    private readonly IMarketingGroupBuyRepository _marketingGroupBuyRepository;
    private readonly IMarketingGroupBuyOrderRepository _marketingGroupBuyOrderRepository;
    private readonly IUsersRepository _usersRepository;
    private readonly ILogger<ShopMarketingPublicAppService> _logger;
    private readonly IUserExtendsRepository _userExtendsRepository;

    public ShopMarketingPublicAppService(IChannelsRepository channelRepository, ISitesRepository sitesRepository,
        IMarketingRepository marketingRepository, IUserLevelsRepository userLevelsRepository,
        IMarketingActivityGoodsRepository marketingActivityGoodsRepository,
        IShopGoodsPublicAppService shopGoodsPublicAppService, IGoodsSkuRepository goodsSkuRepository,
        IMarketingGroupBuyRepository marketingGroupBuyRepository,
        IMarketingGroupBuyOrderRepository marketingGroupBuyOrderRepository, IUsersRepository usersRepository,
        ILogger<ShopMarketingPublicAppService> logger, IUserExtendsRepository userExtendsRepository)
    {
        _channelRepository = channelRepository;
        _sitesRepository = sitesRepository;
        _marketingRepository = marketingRepository;
        _userLevelsRepository = userLevelsRepository;
        _marketingActivityGoodsRepository = marketingActivityGoodsRepository;
        _shopGoodsPublicAppService = shopGoodsPublicAppService;
        _goodsSkuRepository = goodsSkuRepository;
        _marketingGroupBuyRepository = marketingGroupBuyRepository;
        _marketingGroupBuyOrderRepository = marketingGroupBuyOrderRepository;
        _usersRepository = usersRepository;
        _logger = logger;
        _userExtendsRepository = userExtendsRepository;
    }

    #region 商城营销 - 获取列表(微信端)

    [UnitOfWork]
    public virtual async Task<List<GetShopMarketingListResponseDto>> GetShopMarketingListAsync(
        GetShopMarketingListRequestDto input)
    {
        // The empty list is returned as-is when the site code or channel code does not resolve, so
        // an unknown code and "no campaigns" look the same to the caller.
        var response = new List<GetShopMarketingListResponseDto>();
        try
        {
            var result = new List<GetShopMarketingListResponseDto>();
            var site = await _sitesRepository
                .FindAsync(x => x.Code == input.SiteCode)
                .ConfigureAwait(false);
            if (site == null)
                return response;
            var channel = await _channelRepository
                .FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
            if (channel == null)
                return response;
            // Loads every campaign of the site and channel into memory; the keyword, recommend and
            // type filters below run on that list rather than in the database.
            var list = await _marketingRepository.GetListAsync(x =>
                    x.SiteCode == input.SiteCode && x.ChannelCode == input.ChannelCode)
                .ConfigureAwait(false);
            // WhereIf applies each filter only when its input is present; Title.Contains is an
            // ordinal, case-sensitive match here because the list is already materialized.
            list = list
                .WhereIf(!string.IsNullOrEmpty(input.Keyword),
                    x => x.Title.Contains(input.Keyword))
                .WhereIf(input.IsRecommend.HasValue, x => x.IsRecommend == input.IsRecommend)
                .WhereIf(input.MarketingType.HasValue, x => x.Type == input.MarketingType)
                .ToList();

            // UpComing keeps available campaigns that start after now, and InProgress keeps those
            // with now between StartTime and EndTime inclusive. Any other status value falls
            // through the switch and leaves the list unfiltered. With no status given, the
            // start-time test is always true, so every available campaign ending at or after now
            // is kept. For example, a campaign ending yesterday is dropped, while one starting
            // tomorrow is kept.
            if (input.ShopMarketingStatus != null)
                switch (input.ShopMarketingStatus)
                {
                    case ShopMarketingStatus.UpComing:
                        list = list.Where(x =>
                            x.StartTime > DateTime.Now && x.EndTime > DateTime.Now &&
                            x.Status == XTime.Enum.Status.Available).ToList();
                        break;
                    case ShopMarketingStatus.InProgress:
                        list = list.Where(x =>
                            x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now &&
                            x.Status == XTime.Enum.Status.Available).ToList();
                        break;
                }
            else
                list = list.Where(x =>
                        ((x.StartTime <= DateTime.Now || x.StartTime > DateTime.Now) &&
                         x.EndTime >= DateTime.Now &&
                         x.Status == XTime.Enum.Status.Available))
                    .ToList();


            // With no matching campaigns, the SKU lookups are skipped and an empty result is
            // returned.
            if (list.Any())
            {
                list = list.OrderBy(x => x.StartTime).ToList();

                var marketingIds = list.Select(x => x.Id).ToList();
                // These two are unexecuted queries, not lists; every Any or Where on them below
                // sends a new database query per campaign.
                var marketingGoodsList = (await _marketingActivityGoodsRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x => marketingIds.Contains(x.MarketingId));
                // Materializes the SKU ids now so that the SKU query can use them in a Contains
                // filter.
                var skuIds = marketingGoodsList.Select(x => x.SkuId).ToList();
                var goodsSkusList = (await _goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => skuIds.Contains(x.Id));
                foreach (var marketing in list)
                {
                    var marketingDto = ObjectMapper.Map<Marketing, GetShopMarketingListResponseDto>(marketing);

                    // LevelIds holds level ids as one string, which StringToArray splits; each
                    // part must be a valid Guid, or Guid.Parse throws and the catch below
                    // rethrows.
                    if (!marketing.LevelIds.IsNullOrEmpty())
                    {
                        var levelIdList =
                            ObjectHelper.StringToArray(marketing.LevelIds).Select(Guid.Parse);
                        // Queries the level names separately for each campaign that has levels, so
                        // the cost grows with the number of campaigns.
                        var levelsDtoList =
                            (await _userLevelsRepository.GetQueryableAsync().ConfigureAwait(false))
                            .Where(x => levelIdList.Contains(x.Id)).Select(x =>
                                new ShopMarketingLevelsDto() { Id = x.Id, Name = x.Name }).ToList();

                        marketingDto.LevelInfos = levelsDtoList;
                    }

                    // Status is recomputed from the current time for each item. A campaign
                    // matching neither branch, such as an ended or unavailable one, keeps whatever
                    // status the mapper set.
                    if (marketing.StartTime <= DateTime.Now && marketing.EndTime >= DateTime.Now &&
                        marketing.Status == XTime.Enum.Status.Available)
                        marketingDto.ShopMarketingStatus = ShopMarketingStatus.InProgress;
                    else if (marketing.StartTime > DateTime.Now && marketing.EndTime > DateTime.Now &&
                             marketing.Status == XTime.Enum.Status.Available)
                        marketingDto.ShopMarketingStatus = ShopMarketingStatus.UpComing;
                    //排除商品数量为空得商品
                    if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.Goods)
                    {
                        // A Goods-join campaign is returned only if at least one of its linked SKU
                        // ids still exists in the SKU repository. For example, a campaign whose
                        // two linked SKUs were both deleted is left out, while campaigns of other
                        // join types are always added.
                        var marketingGoods = marketingGoodsList.Where(x => x.MarketingId == marketing.Id);
                        if (marketingGoods.Any())
                        {
                            var marketingSkuIds = marketingGoods.Select(x => x.SkuId).ToList();
                            var goodsSkus = goodsSkusList.Where(x => marketingSkuIds.Contains(x.Id));
                            if (goodsSkus.Any()) result.Add(marketingDto);
                        }
                    }
                    else
                    {
                        result.Add(marketingDto);
                    }
                }
            }

            response = result;
        }
        catch (Exception e)
        {
            // Rethrowing keeps the original stack trace; unlike the other methods here, this one
            // lets the caller see the failure.
            throw;
        }

        return response;
    }

    #endregion

    #region 商品营销展示(微信端)

    /// <param name="id">商品SkuId</param>
    [UnitOfWork]
    public virtual async Task<ShopGoodsBySKUResponseDto> GetShopMarketingGoodsAsync(Guid id)
    {
        // Returns an empty DTO when no campaign is running, when no SKUs are picked, or when any
        // exception occurs; id is the SKU being viewed.
        var response = new ShopGoodsBySKUResponseDto();
        try
        {
            var result = new ShopGoodsBySKUResponseDto();
            //先查正在进行中的营销
            var InProgressMarketingList = await _marketingRepository.GetListAsync(x =>
                x.Status == XTime.Enum.Status.Available &&
                DateTime.Now >= x.StartTime && DateTime.Now <= x.EndTime).ConfigureAwait(false);
            if (InProgressMarketingList.Count > 0)
            {
                var InProgressMarketingIds = InProgressMarketingList.Select(x => x.Id).ToList();
                // Only Platform goods rows of the running campaigns are considered for the Goods
                // join type.
                var InProgressMarketingGoodsList = await _marketingActivityGoodsRepository.GetListAsync(x =>
                    InProgressMarketingIds.Contains(x.MarketingId) && x.GoodType == ShopMarketingGoodsType.Platform).ConfigureAwait(false);
                var SkuIds = new List<Guid>();
                // Stops at the first campaign that decides the result, so the repository's list
                // order picks the winner. An All campaign always stops the loop, even when it
                // finds no SKUs. A Goods campaign stops it only if it lists id; otherwise the next
                // campaign is tried.
                foreach (var marketing in InProgressMarketingList)
                {
                    //全部
                    if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.All)
                    {
                        // Loads every SKU except the viewed one into memory and keeps the first
                        // nine in whatever order the repository returns them.
                        var InProgressMarketingGoods =
                            await _goodsSkuRepository.GetListAsync(x => x.Id != id)
                                .ConfigureAwait(false);
                        if (InProgressMarketingGoods.Count > 0)
                        {
                            SkuIds = InProgressMarketingGoods.Take(9).Select(x => x.Id).ToList();
                        }

                        break;
                    }
                    //指定商品
                    else if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.Goods)
                    {
                        var InProgressMarketingGoods =
                            InProgressMarketingGoodsList.Where(x => x.MarketingId == marketing.Id).ToList();
                        if (InProgressMarketingGoods.Count > 0)
                        {
                            var MarketingGoodSku = InProgressMarketingGoods.Where(x => x.SkuId == id)
                                .ToList();
                            if (MarketingGoodSku.Count > 0)
                            {
                                // Suggests up to nine of the campaign's other SKUs. For example, a
                                // campaign with SKUs A, B and id yields A and B.
                                SkuIds = InProgressMarketingGoods.Where(x => x.SkuId != id).Select(x => x.SkuId).Take(9)
                                    .ToList();
                                break;
                            }
                        }
                    }
                }

                if (SkuIds.Count > 0)
                {
                    // Full goods details for the chosen SKU ids come from the goods public
                    // service; its result replaces the empty DTO.
                    result = await _shopGoodsPublicAppService.ShopGoodsBySKUAsync(new ShopGoodsBySKURequestDto { SkuIds = SkuIds }).ConfigureAwait(false);
                }
            }

            response = result;
        }
        catch (Exception e)
        {
        }

        return response;
    }

    #endregion

    #region 获取拼团列表(微信端)

    [UnitOfWork]
    public virtual async Task<PagedResultDto<GetShopMarketingGroupBuyPageResponseDto>>
        GetShopMarketingGroupBuyPageAsync(GetShopMarketingGroupBuyPageRequestDto input)
    {
        // Stays empty if the site or channel code is unknown or if an exception is caught below.
        var response = new PagedResultDto<GetShopMarketingGroupBuyPageResponseDto>();
        try
        {
            var site = await _sitesRepository
                .FindAsync(x => x.Code == input.SiteCode)
                .ConfigureAwait(false);
            if (site == null)
                return response;
            var channel = await _channelRepository
                .FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
            if (channel == null)
                return response;
            // Page size comes straight from the input, and the skip count from
            // input.GetSkipCount().
            var requestDto = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };

            var query = await _marketingGroupBuyRepository.GetQueryableAsync().ConfigureAwait(false);
            // Only groups still in progress for the requested SKU are listed.
            query = query.Where(x => x.Status == Marketing_Activity.ShopMarketingGroupBuyInProgress 
            && x.SkuId == input.SkuId);
            // Counted before paging, so TotalCount covers all matching groups and not just this
            // page.
            var count = query.Count();

            // Newest groups first; paging runs in the database, and mapping runs after ToList on
            // the page only.
            var list = query.OrderByDescending(x => x.CreateTime)
                .PageBy(requestDto).ToList().Select(x =>
                {
                    var dto = ObjectMapper.Map<MarketingGroupBuy, GetShopMarketingGroupBuyPageResponseDto>(x);
                    
                    return dto;
                }).ToList();
            if (list.Count > 0)
            {
                // User extensions and paid orders are fetched once for the whole page and then
                // matched in memory per group.
                var userIds = list.Select(x => x.GroupUser).ToList();
                var userExtend = await _userExtendsRepository.GetListAsync(x => userIds.Contains(x.UserId)).ConfigureAwait(false);
                var userExtendList = userExtend;
                var GroupBuyIds = list.Select(x => x.Id).ToList();
                var groupBuyOrder = await _marketingGroupBuyOrderRepository.GetListAsync(x => GroupBuyIds.Contains(x.GroupBuyId) && x.PaymentStatus == Marketing_Activity.ShopMarketingGroupBuyOrderPaymentComplete).ConfigureAwait(false);
                var groupBuyOrderList = groupBuyOrder;
                list.ForEach(x =>
                {
                    var num = groupBuyOrderList.Where(g => g.GroupBuyId == x.Id).Count();
                    // Remaining places are the group size minus paid orders, never below zero. For
                    // example, a group of 3 with 2 paid orders gives 1, and with 5 paid orders
                    // gives 0.
                    x.RemainderNumber = x.GroupNumber - num <= 0 ? 0 : x.GroupNumber - num;
                    // The avatar is the group leader's; it stays unset when the leader has no
                    // extension record.
                    var u = userExtendList.Where(u => u.UserId == x.GroupUser).FirstOrDefault();
                    if (u != null)
                    {
                        x.Avatar = u.Avatar;
                    }
                }); 
            }

            response = new PagedResultDto<GetShopMarketingGroupBuyPageResponseDto>
            {
                Items = list,
                TotalCount = count
            };
        }
        catch (Exception e)
        {
            // After logging, the response still holds the empty paged result created at the start,
            // because it is only replaced on success.
            _logger.LogError(e, "获取拼团列表异常");
        }

        return response;
    }

    /// <summary>
    /// 获取拼团详情
    /// </summary>
    [UnitOfWork]
    public virtual async Task<GetShopMarketingGroupBuyResponseDto> GetShopMarketingGroupBuyAsync(Guid id)
    {
        // Returned unchanged for an unknown id or on a caught exception.
        var response = new GetShopMarketingGroupBuyResponseDto();
        try
        {
            var shopMarketingGroupBuy = await _marketingGroupBuyRepository.FindAsync(id).ConfigureAwait(false);
            if (shopMarketingGroupBuy == null)
                return response;
            var result = ObjectMapper.Map<MarketingGroupBuy, GetShopMarketingGroupBuyResponseDto>(shopMarketingGroupBuy);
            // Only orders whose payment completed count as members.
            var groupBuyOrderEntities = await _marketingGroupBuyOrderRepository.GetListAsync(x => x.GroupBuyId == shopMarketingGroupBuy.Id 
            && x.PaymentStatus == Marketing_Activity.ShopMarketingGroupBuyOrderPaymentComplete).ConfigureAwait(false);
            var groupBuyOrderList = groupBuyOrderEntities;
            // With no paid orders, RemainderNumber, Avatar and GroupBuyOrders keep the values the
            // mapper produced.
            if (groupBuyOrderList.Any())
            {
                var userIds = groupBuyOrderList.Select(x => x.UserId).ToList();
                var userEntities = await _usersRepository.GetListAsync(x => userIds.Contains(x.Id)).ConfigureAwait(false);
                var users = userEntities;
                // Extensions are loaded only for users with paid orders, so the leader's avatar
                // below is found only if the leader also has a paid order in this group.
                var userExtends = await _userExtendsRepository.GetListAsync(x => userIds.Contains(x.UserId)).ConfigureAwait(false);
                var userExtendList = userExtends;
                // Same clamped remainder as in the paged list; for example, a group of 4 with 1
                // paid order gives 3.
                result.RemainderNumber = shopMarketingGroupBuy.GroupNumber - groupBuyOrderList.Count <= 0
                    ? 0
                    : shopMarketingGroupBuy.GroupNumber - groupBuyOrderList.Count;
                var userExtend = userExtendList.Where(u => u.UserId == shopMarketingGroupBuy.GroupUser).FirstOrDefault();
                if (userExtend != null)
                {
                    result.Avatar = userExtend.Avatar;
                }
                var groupBuyOrders = new List<ShopMarketingGroupBuyOrderDto>();
                // Orders whose user no longer exists are skipped. A user with two paid orders
                // appears twice.
                foreach (var item in groupBuyOrderList)
                {
                    var user = users.FirstOrDefault(u => u.Id == item.UserId);

                    if (user != null)
                    {
                        var groupBuyOrder = new ShopMarketingGroupBuyOrderDto()
                        {
                            UserId = item.UserId,
                            UserName = user.Name
                        };
                        var userExtendItem = userExtendList.FirstOrDefault(u => u.UserId == item.UserId);
                        if (userExtendItem != null)
                        {
                            groupBuyOrder.Avatar = userExtendItem.Avatar;
                        }
                        groupBuyOrders.Add(groupBuyOrder);
                    }
                }
                result.GroupBuyOrders = groupBuyOrders;
            }
            response = result;

        }
        catch (Exception e)
        {
            // Logs the failure and returns the empty DTO, so callers cannot tell an error from a
            // missing group.
            _logger.LogError(e, "获取拼团详情异常");
        }

        return response;
    }
    #endregion

}
