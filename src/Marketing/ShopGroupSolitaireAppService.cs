/*
 * Serves the signed-in distributor's group solitaire records through paged listing, creation, a
 * detail view with goods, SKUs and active marketing prices, editing, deletion, publishing and
 * summary counts. Writes first build or change entities through GroupSolitaireManager or
 * GroupSolitaireGoodsManager, then persist them through the matching repository. Selected SKU ids
 * become GroupSolitaireGoods rows linked by GroupSolitaireId, and image lists are stored
 * comma-joined and split again on read. The list and detail views derive the same display state
 * from IsPublic, Status and the time window. Each method logs any exception and returns its
 * response object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Site;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Every method needs an authenticated caller. The owner filters in the update, delete and publish
/// methods compare records against CurrentUser.Id. Each method is marked RemoteService(IsEnabled =
/// false), so ABP does not generate an HTTP endpoint for it automatically.
/// </summary>
[Authorize]
public class ShopGroupSolitaireAppService(
    ISitesRepository sitesRepository,
    IGoodsRepository goodsRepository,
    IGoodsSkuRepository goodsSkuRepository,
    GroupSolitaireManager groupSolitaireManager,
    IGroupSolitaireRepository groupSolitaireRepository,
    GroupSolitaireGoodsManager groupSolitaireGoodsManager,
    IGroupSolitaireGoodsRepository groupSolitaireGoodsRepository,
    IUsersRepository usersRepository,
    IGoodsInfoRepository goodsInfoRepository,
    IMarketingRepository marketingRepository,
    IMarketingActivityGoodsRepository marketingActivityGoodsRepository,
    ILogger<ShopGroupSolitaireAppService> logger,
    IUserExtendsRepository userExtendsRepository)
    : ApplicationService, IShopGroupSolitaireAppService
{
    /// <summary>
    /// 分页获取群接龙列表
    /// </summary>
    /// <param name="input"></param>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<PagedResultDto<GetShopGroupSolitairePageResponseDto>> GetShopGroupSolitairePageAsync(
        GetShopGroupSolitairePageRequestDto input)
    {
        // This empty page (no items, zero total) is what the caller gets when the site or current
        // user is missing or an exception is caught.
        var response = new PagedResultDto<GetShopGroupSolitairePageResponseDto>();
        try
        {
            // The site only gates the call: an unknown SiteCode ends with an empty page, and the
            // query below is not narrowed by site.
            var site = await sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (site == null) return response;
            // Converts the request's page size and skip offset into the ABP paging request that
            // PageBy reads further down.
            var requestDto = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };
            // The current user's name fills DistributionUserName on every row, since all rows are
            // filtered to this user below.
            var identityUserQueryable = await usersRepository.GetListAsync(x => x.Id == CurrentUser.Id)
                .ConfigureAwait(false);
            var user = identityUserQueryable.FirstOrDefault();
            if (user == null) return response;
            //获取用户小程序端头像
            var userExtend = await userExtendsRepository.FindAsync(x => x.UserId == user.Id).ConfigureAwait(false);
            var query = await groupSolitaireRepository.GetQueryableAsync().ConfigureAwait(false);
            // ReSharper disable once UseSwitchExpression
            if (input.GroupSolitaireType.HasValue)
            {
                // Narrows by display state using the same rules the projection uses to label rows,
                // so a filtered row maps back to the requested type. A null GroupSolitaireType, or
                // a value with no case here, leaves the state unfiltered. Boundaries: StartTime
                // equal to now counts as InProgress, and EndTime equal to now is still InProgress
                // rather than AlreadyOver.
                switch (input.GroupSolitaireType)
                {
                    //进行中
                    case GroupSolitaireType.InProgress:
                        // Example: at 10:00, a public record with Status Normal running from 09:00
                        // to 18:00 passes this filter; the same record at 08:00 would pass
                        // WillStart instead.
                        query = query.Where(x => x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now
                                                                             && x.IsPublic && x.Status == Status.Normal);
                        break;
                    //即将开始
                    case GroupSolitaireType.WillStart:
                        query = query.Where(x => x.StartTime > DateTime.Now && x.EndTime > DateTime.Now
                                                                            && x.IsPublic && x.Status == Status.Normal);
                        break;
                    //已结束
                    case GroupSolitaireType.AlreadyOver:
                        query = query.Where(x => x.StartTime < DateTime.Now && x.EndTime < DateTime.Now
                                                                            && x.IsPublic && x.Status == Status.Normal);
                        break;
                    //待发布
                    case GroupSolitaireType.ToBepublished:
                        // Drafts are chosen by IsPublic false and Status Normal alone, whatever
                        // their start and end times.
                        query = query.Where(x => x.IsPublic == false && x.Status == Status.Normal);
                        break;
                    //已发布
                    case GroupSolitaireType.Release:
                        // Completed public records are chosen regardless of their time window.
                        query = query.Where(x => x.IsPublic && x.Status == Status.Completed);
                        break;
                }
            }

            //指定分销员
            query = query.Where(x => x.DistributionUserId == CurrentUser.Id);

            // Counted before ordering and paging, so TotalCount is the size of the whole filtered
            // set rather than of this page.
            var totalCount = query.Count();
            // Newest first by CreateTime. ToList loads the page before Select, so the JSON parsing
            // and string splitting in the projection run in memory.
            var list = query.OrderByDescending(x => x.CreateTime).PageBy(requestDto)
                .ToList()
                .Select(x =>
                {
                    var item = new GetShopGroupSolitairePageResponseDto();
                    // Copies the entity's matching values into the DTO; the lines below overwrite
                    // the fields that need conversion or come from other tables.
                    JsonHelper.CopyProperties(x, item);
                    item.DistributionUserName = user.Name;
                    // Images are stored comma-joined by create and update, so splitting restores
                    // the list; for example "a.jpg,b.jpg" becomes two entries.
                    if (!string.IsNullOrEmpty(x.Images)) item.Images = x.Images.Split(",").ToList();
                    // The list row shows only the first four goods configs; the detail view
                    // returns the full list.
                    if (!string.IsNullOrEmpty(x.OrderGoodsJson))
                        item.OrderGoodsJson = JsonConvert.DeserializeObject<List<ShopGroupSolitaireGoodsConfig>>(x.OrderGoodsJson)!.Take(4).ToList();
                    if (userExtend != null)
                    {
                        item.Avatar = userExtend.Avatar;
                    }

                    // The states are tested in a fixed order, and the first match wins. A record
                    // that matches none, such as one that is not public and has Status Completed,
                    // keeps the DTO's default GroupSolitaireType.
                    if (x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now && x.IsPublic && x.Status == Status.Normal)
                        item.GroupSolitaireType = GroupSolitaireType.InProgress;
                    else if (x.StartTime > DateTime.Now && x.EndTime > DateTime.Now && x.IsPublic &&
                             x.Status == Status.Normal)
                        item.GroupSolitaireType = GroupSolitaireType.WillStart;
                    else if (x.StartTime < DateTime.Now && x.EndTime < DateTime.Now && x.IsPublic && x.Status == Status.Normal)
                        item.GroupSolitaireType = GroupSolitaireType.AlreadyOver;
                    else if (!x.IsPublic && x.Status == Status.Normal)
                        item.GroupSolitaireType = GroupSolitaireType.ToBepublished;
                    else if (x.IsPublic && x.Status == Status.Completed)
                        item.GroupSolitaireType = GroupSolitaireType.Release;
                    return item;
                }).ToList();


            response = new PagedResultDto<GetShopGroupSolitairePageResponseDto>
            {
                Items = list,
                TotalCount = totalCount
            };
        }
        catch (Exception e)
        {
            // The exception is logged and swallowed, so the caller receives the empty page built
            // at the start.
            logger.LogError(e, "分页获取群接龙列表异常！");
        }

        return response;
    }

    /// <summary>
    /// 发起群接龙
    /// </summary>
    /// <param name="input"></param>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<CreateShopGroupSolitaireResponseDto> CreateShopGroupSolitaireAsync(
        CreateShopGroupSolitaireRequestDto input)
    {
        // This default response, with no Result and no Id set, is returned for empty SkuIds, an
        // unknown SKU, or a caught exception.
        var response = new CreateShopGroupSolitaireResponseDto();
        try
        {
            if (input.SkuIds is not { Count: > 0 }) return response;
            // Each SKU is looked up separately before anything is written. A single unknown id
            // ends the call with no record created.
            foreach (var skuId in input.SkuIds)
            {
                var goodSku = await goodsSkuRepository.GetListAsync(x => x.Id == skuId)
                    .ConfigureAwait(false);
                var sku = goodSku.FirstOrDefault();
                if (sku == null) return response;
            }

            // Example: images ["a.jpg","b.jpg"] are stored as "a.jpg,b.jpg". With no images an
            // empty string is stored, which the read methods skip.
            var images = string.Empty;
            if (input.Images?.Count > 0) images = string.Join(",", input.Images);
            // The caller becomes the record's DistributionUserId, which the list, update, delete
            // and publish filters later match. If CurrentUser.Id is null, .Value throws, and the
            // catch below logs it.
            var groupSolitaire = await groupSolitaireManager.CreateAsync(input.SiteCode, input.Title, input.Synopsis,
                images,
                input.StartTime, input.EndTime, CurrentUser.Id!.Value, input.IsPublic).ConfigureAwait(false);

            var shopGroupSolitaireModel = await groupSolitaireRepository.InsertAsync(groupSolitaire).ConfigureAwait(false);
            // Goods links are created only when the insert produced a real key.
            if (shopGroupSolitaireModel.Id != Guid.Empty)
            {
                var goodsQueryable = await goodsRepository.GetQueryableAsync().ConfigureAwait(false);
                var goodsSkuQueryable = await goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);

                // Inner join of SKUs to their parent goods, keeping only the selected SKUs. The
                // result has one row per distinct selected SKU, so an id repeated in SkuIds still
                // yields one link. A SKU without a goods row is dropped.
                var goodsQuery = goodsQueryable
                    .Join(goodsSkuQueryable,
                        goods => goods.Id,
                        goodsSku => goodsSku.GoodsId,
                        (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku })
                    .Where(x => input.SkuIds.Contains(x.GoodSku.Id));
                var goodsList = goodsQuery.ToList();
                if (goodsList.Count > 0)
                {
                    var shopGroupSolitaireGoods = new List<GroupSolitaireGoods>();
                    // Each joined row becomes a GroupSolitaireGoods holding goods and SKU names as
                    // well as their ids. All of them are written together by the single
                    // InsertManyAsync below.
                    foreach (var goods in goodsList)
                    {
                        var groupSolitaireGoods = await groupSolitaireGoodsManager.CreateAsync(input.SiteCode,
                            shopGroupSolitaireModel.Id,
                            goods.Goods.Id,
                            goods.Goods.Name,
                            goods.GoodSku.Id,
                            goods.GoodSku.Name).ConfigureAwait(false);
                        shopGroupSolitaireGoods.Add(groupSolitaireGoods);
                    }

                    await groupSolitaireGoodsRepository.InsertManyAsync(shopGroupSolitaireGoods).ConfigureAwait(false);
                }
            }

            // Result is true when the insert returned a non-empty Id, and the same Id is handed
            // back.
            response = new CreateShopGroupSolitaireResponseDto
            {
                Result = shopGroupSolitaireModel?.Id != Guid.Empty,
                Id = shopGroupSolitaireModel!.Id
            };
        }
        catch (Exception e)
        {
            logger.LogError(e, "发起群接龙异常！");
        }

        return response;
    }

    /// <summary>
    /// 获取群接龙详情
    /// </summary>
    /// <param name="id"></param>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<GetShopGroupSolitaireResponseDto> GetShopGroupSolitaireAsync(Guid id)
    {
        // Stays empty when the record is missing, none of its linked goods still exist, the
        // distributor's user record is missing, or an exception is caught.
        var response = new GetShopGroupSolitaireResponseDto();
        try
        {
            // Looked up by id alone. The update, delete and publish methods additionally require
            // the caller to own the record.
            var shopGroupSolitaireQueryable =
                await groupSolitaireRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false);
            var shopGroupSolitaireModel = shopGroupSolitaireQueryable.FirstOrDefault();
            if (shopGroupSolitaireModel == null) return response;
            var shopGroupSolitaireGoods = await groupSolitaireGoodsRepository
                .GetListAsync(x => x.GroupSolitaireId == shopGroupSolitaireModel.Id).ConfigureAwait(false);
            var shopGoodsQueryable = await goodsRepository.GetQueryableAsync().ConfigureAwait(false);
            var goodsSkuQueryable = await goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);
            //提前获取商品详情信息，用于下面的关联查询
            var shopGoodsInfoQueryable = await goodsInfoRepository.GetQueryableAsync().ConfigureAwait(false);
            // The outer source is an in-memory list, so this query runs as LINQ to Objects and
            // enumerates the goods, SKU and goods-info queryables. Goods and SKUs are inner joins,
            // so a link whose goods or SKU no longer exists is dropped. Goods info is a left join,
            // so gi is null for goods without an info row.
            var goodsQuery = from groupSolitaireGoods in shopGroupSolitaireGoods
                             join goods in shopGoodsQueryable on groupSolitaireGoods.GoodsId equals goods.Id
                             join goodsSku in goodsSkuQueryable on groupSolitaireGoods.SkuId equals goodsSku.Id
                             join goodsInfo in shopGoodsInfoQueryable on goods.Id equals goodsInfo.GoodsId into goodsInfos
                             from gi in goodsInfos.DefaultIfEmpty()
                             select new { groupSolitaireGoods, goods, goodsSku, gi };
            var goodsList = goodsQuery.ToList();
            // A record whose linked goods have all disappeared is returned as an empty response
            // even though the record itself exists.
            if (goodsList.Count == 0)
            {
                return response;
            }

            // Looks up the record's distributor, not the caller, for the name and avatar shown on
            // the detail.
            var identityUserQueryable = await usersRepository
                .GetListAsync(x => x.Id == shopGroupSolitaireModel.DistributionUserId).ConfigureAwait(false);
            var user = identityUserQueryable.FirstOrDefault();
            if (user == null) return response;
            //获取用户小程序端头像
            var userExtend = await userExtendsRepository.FindAsync(x => x.UserId == user.Id).ConfigureAwait(false);
            //获取群接龙详情
            var shopGroupSolitaireDto = new GetShopGroupSolitaireResponseDto();
            JsonHelper.CopyProperties(shopGroupSolitaireModel, shopGroupSolitaireDto);
            if (!string.IsNullOrEmpty(shopGroupSolitaireModel.Images))
                shopGroupSolitaireDto.Images = shopGroupSolitaireModel.Images.Split(",").ToList();
            shopGroupSolitaireDto.DistributionUserName = user.Name;
            if (!string.IsNullOrEmpty(shopGroupSolitaireModel.OrderGoodsJson))
                shopGroupSolitaireDto.OrderGoodsJson =
                    JsonConvert.DeserializeObject<List<ShopGroupSolitaireGoodsConfig>>(shopGroupSolitaireModel
                        .OrderGoodsJson);
            if (userExtend != null)
            {
                shopGroupSolitaireDto.Avatar = userExtend.Avatar;
            }
            
            // Counts every record of this distributor in any state, and reports that count as
            // TotalCount on the detail.
            var shopGroupSolitaireCount = await groupSolitaireRepository
                .GetListAsync(x => x.DistributionUserId == shopGroupSolitaireModel.DistributionUserId)
                .ConfigureAwait(false);

            shopGroupSolitaireDto.TotalCount = shopGroupSolitaireCount.Count();

            var marketingInfoList = new List<MarketingInfo>();
            var skuIds = goodsList.Select(x => x.goodsSku.Id).ToList();
            // Only activities that are enabled and whose start and end window contains the current
            // time are considered.
            var marketingList = await marketingRepository.GetListAsync(x =>
                x.Status == MarketingStatus.Enable && DateTime.Now >= x.StartTime && DateTime.Now <= x.EndTime)
                .ConfigureAwait(false);
            if (marketingList.Any())
            {
                var marketingIds = marketingList.Select(x => x.Id).ToList();
                // Activity goods are limited to those active activities, to product-type entries,
                // and to SKUs linked to this record.
                var marketingGoods = await marketingActivityGoodsRepository.GetListAsync(x =>
                    marketingIds.Contains(x.MarketingId) &&
                    x.GoodType == MarketingGoodType.Product && skuIds.Contains(x.SkuId)).ConfigureAwait(false);
                if (marketingGoods.Any())
                {
                    // Builds one MarketingInfo per matching activity-goods row, combining the
                    // activity's tag, times, type and config with the row's discount and present
                    // price.
                    foreach (var item in marketingGoods)
                    {
                        var marketing = marketingList.Where(x => x.Id == item.MarketingId).FirstOrDefault();
                        var marketingInfo = new MarketingInfo()
                        {
                            MarketingId = marketing.Id,
                            MarketingTag = marketing!.Tag,
                            MarketingEndTime = marketing.EndTime,
                            MarketingStartTime = marketing.StartTime,
                            MarketingType = marketing.Type,
                            Config = marketing.Config,
                            MarketingGoodsId = item.GoodsId,
                            MarketingGoodsSkuId = item.SkuId,
                            Discount = item.Discount,
                            PresentPrice = item.PresentPrice,
                            DiscountType = item.DiscountType
                        };
                        marketingInfoList.Add(marketingInfo);
                    }
                }
            }

            var shopGroupSolitaireGoodList = new List<ShopGroupSolitaireGoodsDto>();
            // One entry per distinct goods. Each element is the first joined row for that goods,
            // and it supplies the goods-level fields and the goods-info row.
            var goodsIds = goodsList.DistinctBy(x => x.goods.Id).ToList();
            foreach (var item in goodsIds)
            {
                var shopGroupSolitaireGood = new ShopGroupSolitaireGoodsDto
                {
                    GoodsId = item.goods.Id,
                    GoodsName = item.goods.Name,
                    EquityCardPrice = !string.IsNullOrEmpty(item.goods.EquityCardPrice)
                        ? JsonConvert.DeserializeObject<List<SolitaireGoodsEquityCardPriceDto>>(item.goods.EquityCardPrice)
                        : [],
                    MarketPrice = item.goods.MarketPrice,
                    MaxBuy = item.goods.MaxBuy,
                    MinBuy = item.goods.MinBuy,
                    Price = item.goods.Price,
                    SalesVolume = item.goods.SalesVolume,
                    Thumb = !string.IsNullOrEmpty(item.goods.Thumb) ? item.goods.Thumb.Split(",").ToList() : [],
                    OpeningTime = item.goods.OpeningTime,
                    OpeningTimeType = item.goods.OpeningTimeType,
                    PublishDate = item.goods.PublishDate
                };
                
                // LimitsPurchases is read from the goods-info config JSON. It stays unset when
                // there is no info row or the config is empty.
                var goodsInfoConfig = item.gi?.Config;
                if (!string.IsNullOrEmpty(goodsInfoConfig))
                {
                    var goodsInfoConfigDto = JsonHelper.Deserialize<GoodsInfoConfigDto>(goodsInfoConfig);
                    shopGroupSolitaireGood.LimitsPurchases = goodsInfoConfigDto?.LimitsPurchases;
                }

                // Every joined row of this goods becomes one SKU entry. PurchaseCount comes from
                // the group solitaire link row, while stock and prices come from the SKU.
                var goodsSkus = goodsList.Where(x => x.goods.Id == item.goods.Id).ToList();
                if (goodsSkus.Count > 0)
                {
                    var shopGroupSolitaireGoodSkus = new List<ShopGroupSolitaireGoodsSkuDto>();
                    foreach (var goods in goodsSkus)
                    {
                        var shopGroupSolitaireGoodSku = new ShopGroupSolitaireGoodsSkuDto
                        {
                            SkuId = goods.goodsSku.Id,
                            SkuName = goods.goodsSku.Name,
                            Specifications = goods.goodsSku.Specifications,
                            EquityCardPrice = !string.IsNullOrEmpty(goods.goodsSku.EquityCardPrice)
                                ? JsonConvert.DeserializeObject<List<SolitaireGoodsEquityCardPriceDto>>(goods.goodsSku.EquityCardPrice)
                                : [],
                            Images = goods.goodsSku.Images,
                            Thumb = goods.goodsSku.Thumb,
                            MarketPrice = goods.goodsSku.MarketPrice,
                            MaxBuy = goods.goodsSku.MaxBuy,
                            MinBuy = goods.goodsSku.MinBuy,
                            Price = goods.goodsSku.Price,
                            PurchaseCount = goods.groupSolitaireGoods.PurchaseCount,
                            Stock = goods.goodsSku.Stock,
                            IsDefaults = goods.goodsSku.IsDefaults,
                            Name = goods.goodsSku.Name,
                            SalesVolume = goods.goodsSku.SalesVolume,
                            Title = goods.goodsSku.Title,
                        };
                        if (marketingInfoList.Any())
                        {
                            // When a SKU appears in more than one active activity, the first match
                            // in marketingGoods order is attached and the others are ignored.
                            var marketingInfo = marketingInfoList.Where(x =>
                                x.MarketingGoodsId == goods.goodsSku.GoodsId &&
                                x.MarketingGoodsSkuId == goods.goodsSku.Id).FirstOrDefault();
                            if (marketingInfo != null)
                            {
                                shopGroupSolitaireGoodSku.MarketingInfo = marketingInfo;
                            }
                        }

                        shopGroupSolitaireGoodSkus.Add(shopGroupSolitaireGoodSku);
                    }

                    shopGroupSolitaireGood.ShopGroupSolitaireGoodsSku = shopGroupSolitaireGoodSkus;
                }

                shopGroupSolitaireGoodList.Add(shopGroupSolitaireGood);
            }

            shopGroupSolitaireDto.ShopGroupSolitaireGoodsList = shopGroupSolitaireGoodList;
            // Same ordered state mapping as the list view. A record that matches none of the
            // states keeps the DTO's default type.
            if (shopGroupSolitaireModel.StartTime <= DateTime.Now && shopGroupSolitaireModel.EndTime >= DateTime.Now
                                                                  && shopGroupSolitaireModel.IsPublic &&
                                                                  shopGroupSolitaireModel.Status == Status.Normal)
                shopGroupSolitaireDto.GroupSolitaireType = GroupSolitaireType.InProgress;
            else if (shopGroupSolitaireModel.StartTime > DateTime.Now && shopGroupSolitaireModel.EndTime > DateTime.Now &&
                     shopGroupSolitaireModel.IsPublic && shopGroupSolitaireModel.Status == Status.Normal)
                shopGroupSolitaireDto.GroupSolitaireType = GroupSolitaireType.WillStart;
            else if (shopGroupSolitaireModel.StartTime < DateTime.Now && shopGroupSolitaireModel.EndTime < DateTime.Now &&
                     shopGroupSolitaireModel.IsPublic && shopGroupSolitaireModel.Status == Status.Normal)
                shopGroupSolitaireDto.GroupSolitaireType = GroupSolitaireType.AlreadyOver;
            else if (!shopGroupSolitaireModel.IsPublic && shopGroupSolitaireModel.Status == Status.Normal)
                shopGroupSolitaireDto.GroupSolitaireType = GroupSolitaireType.ToBepublished;
            else if (shopGroupSolitaireModel.IsPublic && shopGroupSolitaireModel.Status == Status.Completed)
                shopGroupSolitaireDto.GroupSolitaireType = GroupSolitaireType.Release;
            //更新浏览人数
            if (shopGroupSolitaireModel.IsPublic && shopGroupSolitaireModel.StartTime <= DateTime.Now && shopGroupSolitaireModel.EndTime >= DateTime.Now)
            {
                await groupSolitaireManager.UpdateVisitCountAsync(shopGroupSolitaireModel).ConfigureAwait(false);
                await groupSolitaireRepository.UpdateAsync(shopGroupSolitaireModel).ConfigureAwait(false);
            }

            response = shopGroupSolitaireDto;
        }
        catch (Exception e)
        {
            logger.LogError(e, "获取群接龙详情异常！");
        }

        return response;
    }

    /// <summary>
    /// 修改待发布群接龙
    /// (用户针对待发布群接龙进行修改提交时调用)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<UpdateShopGroupSolitaireResponseDto> UpdateShopGroupSolitaireAsync(Guid id,
        UpdateShopGroupSolitaireRequestDto input)
    {
        // Result stays unset when SKU validation fails, the record is not the caller's editable
        // draft, or an exception is caught.
        var response = new UpdateShopGroupSolitaireResponseDto();
        try
        {
            // The same SKU checks as creation run before the record is loaded, so an unknown SKU
            // changes nothing.
            if (input.SkuIds is not { Count: > 0 }) return response;
            foreach (var skuId in input.SkuIds)
            {
                var goodSku = await goodsSkuRepository.GetListAsync(x => x.Id == skuId)
                    .ConfigureAwait(false);
                var goods = goodSku.FirstOrDefault();
                if (goods == null) return response;
            }
            // Only the caller's own record that is still unpublished and in Status Normal can be
            // edited. A published or foreign record returns the empty response.
            var shopGroupSolitaireQueryable =
                await groupSolitaireRepository.GetListAsync(x =>
                        x.Id == id && x.DistributionUserId == CurrentUser.Id && x.IsPublic == false &&
                        x.Status == Status.Normal)
                    .ConfigureAwait(false);
            var shopGroupSolitaireModel = shopGroupSolitaireQueryable.FirstOrDefault();
            if (shopGroupSolitaireModel == null) return response;
            var images = string.Empty;
            if (input.Images?.Count > 0) images = string.Join(",", input.Images);
            // input.IsPublic is passed along with the other fields. The manager changes the entity
            // in memory, and the following UpdateAsync persists it.
            await groupSolitaireManager.UpdateAsync(shopGroupSolitaireModel, input.Title, input.Synopsis,
                images,
                input.StartTime, input.EndTime, input.IsPublic).ConfigureAwait(false);

            await groupSolitaireRepository.UpdateAsync(shopGroupSolitaireModel).ConfigureAwait(false);
            //进行更新时先进行数据清理操作
            var shopGroupSolitaireGoods = await groupSolitaireGoodsRepository
                .GetListAsync(x => x.GroupSolitaireId == shopGroupSolitaireModel.Id).ConfigureAwait(false);
            if (shopGroupSolitaireGoods.Count > 0)
                await groupSolitaireGoodsRepository.DeleteManyAsync(shopGroupSolitaireGoods).ConfigureAwait(false);
            var goodsQueryable = await goodsRepository.GetQueryableAsync().ConfigureAwait(false);
            var goodsSkuQueryable = await goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);
            var goodsQuery = goodsQueryable
                .Join(goodsSkuQueryable,
                    goods => goods.Id,
                    goodsSku => goodsSku.GoodsId,
                    (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku }).Where(x =>
                    input.SkuIds.Contains(x.GoodSku.Id));
            var goodsList = goodsQuery.ToList();
            if (goodsList.Count > 0)
            {
                var shopGroupSolitaireGoodList = new List<GroupSolitaireGoods>();
                foreach (var goods in goodsList)
                {
                    // The site code is taken from the stored record rather than from the request.
                    var groupSolitaireGoods = await groupSolitaireGoodsManager.CreateAsync(
                        shopGroupSolitaireModel.SiteCode,
                        shopGroupSolitaireModel.Id,
                        goods.Goods.Id,
                        goods.Goods.Name,
                        goods.GoodSku.Id,
                        goods.GoodSku.Name).ConfigureAwait(false);
                    shopGroupSolitaireGoodList.Add(groupSolitaireGoods);
                }

                await groupSolitaireGoodsRepository.InsertManyAsync(shopGroupSolitaireGoodList).ConfigureAwait(false);
            }

            // Reports success even when no goods rows were re-created.
            response = new UpdateShopGroupSolitaireResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            logger.LogError(e, "修改待发布群接龙异常！");
        }

        return response;
    }

    /// <summary>
    /// 删除待发布群接龙
    /// (用户针对待发布群接龙进行修改删除时调用)
    /// </summary>
    /// <param name="id"></param>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<DeleteShopGroupSolitaireResponseDto> DeleteShopGroupSolitaireAsync(Guid id)
    {
        var response = new DeleteShopGroupSolitaireResponseDto();
        try
        {
            // Same ownership and draft filter as editing: only the caller's unpublished Status
            // Normal record can be deleted.
            var shopGroupSolitaireQueryable =
                await groupSolitaireRepository.GetListAsync(x =>
                        x.Id == id && x.DistributionUserId == CurrentUser.Id && x.IsPublic == false &&
                        x.Status == Status.Normal)
                    .ConfigureAwait(false);
            var shopGroupSolitaireModel = shopGroupSolitaireQueryable.FirstOrDefault();
            if (shopGroupSolitaireModel == null) return response;
            // The record is removed first, and then its goods links are looked up by its Id and
            // removed.
            await groupSolitaireRepository.DeleteAsync(shopGroupSolitaireModel).ConfigureAwait(false);
            //删除时关联删除群接龙商品
            var shopGroupSolitaireGoods = await groupSolitaireGoodsRepository.GetListAsync(x =>
                x.GroupSolitaireId == shopGroupSolitaireModel.Id).ConfigureAwait(false);
            if (shopGroupSolitaireGoods.Count > 0)
                await groupSolitaireGoodsRepository.DeleteManyAsync(shopGroupSolitaireGoods).ConfigureAwait(false);

            response = new DeleteShopGroupSolitaireResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            logger.LogError(e, "删除待发布群接龙异常！");
        }

        return response;
    }

    /// <summary>
    /// 发布群接龙
    /// (用户针对待发布群接龙发布时调用)
    /// </summary>
    /// <param name="input"></param>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<PubilcShopGroupSolitaireResponseDto> PubilcShopGroupSolitaireAsync(
        PubilcShopGroupSolitaireRequestDto input)
    {
        var response = new PubilcShopGroupSolitaireResponseDto();
        try
        {
            // Only the caller's own unpublished Status Normal record qualifies. Any other record
            // leaves Result unset.
            var shopGroupSolitaireModel = (await
                    groupSolitaireRepository.GetListAsync(x =>
                        x.Id == input.Id && x.DistributionUserId == CurrentUser.Id && x.IsPublic == false &&
                        x.Status == Status.Normal).ConfigureAwait(false))
                .FirstOrDefault();
            if (shopGroupSolitaireModel == null) return response;
            // The flag comes from input.IsPublic. Result is then set true after the update
            // whatever value was sent.
            await groupSolitaireManager.UpdateIsPublicAsync(shopGroupSolitaireModel, input.IsPublic)
                .ConfigureAwait(false);
            await groupSolitaireRepository.UpdateAsync(shopGroupSolitaireModel).ConfigureAwait(false);
            response = new PubilcShopGroupSolitaireResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            logger.LogError(e, "发布群接龙异常！");
        }

        return response;
    }

    /// <summary>
    /// 分销员获取统计群接龙
    /// </summary>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public async Task<DistributionUserInfoResponseDto> DistributionUserInfoAsync()
    {
        var response = new DistributionUserInfoResponseDto();
        try
        {
            // Stays empty when the current user record is missing or an exception is caught.
            var identityUserQueryable =
                await usersRepository.GetListAsync(x => x.Id == CurrentUser.Id).ConfigureAwait(false);
            var user = identityUserQueryable.FirstOrDefault();
            if (user == null) return response;
            //获取用户小程序端头像
            var userExtend = await userExtendsRepository.FindAsync(x => x.UserId == user.Id).ConfigureAwait(false);
            var userInfo = new DistributionUserInfoResponseDto
            {
                DistributionUserId = user.Id,
                DistributionUserName = user.Name
            };
            if (userExtend != null)
            {
                userInfo.Avatar = userExtend.Avatar;
            }
            // Counts the caller's public records in any Status and time window. Example: three
            // public records with JoinCount 2, 0 and 5 give SolitaireTotalCount 3 and
            // SolitaireJoinTotalCount 7.
            var shopGroupSolitaireList = await groupSolitaireRepository
                .GetListAsync(x => x.DistributionUserId == CurrentUser.Id && x.IsPublic == true).ConfigureAwait(false);
            userInfo.SolitaireTotalCount = shopGroupSolitaireList.Count;
            userInfo.SolitaireJoinTotalCount = shopGroupSolitaireList.Sum(s => s.JoinCount);
            response = userInfo;
        }
        catch (Exception e)
        {
            logger.LogError(e, "分销员群接龙统计异常！");
        }

        return response;
    }
}
