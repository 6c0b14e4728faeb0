/*
 * Admin service for points-mall activities: paged listing, creation, editing of activities not yet
 * started, status changes, single-activity detail and per-activity statistics. Each public method
 * runs in a unit of work and catches every exception. It logs the exception and returns the
 * response object it created at the start, so callers see failure only as empty fields or an unset
 * Result. Activities and their goods rows are linked by ActivityId. Create and update first reject
 * requests whose SKUs already belong to another live activity with an overlapping time window,
 * then build the goods rows from a join of goods and goods SKUs. The lifecycle state (active,
 * unstart, Ended, revoke) is not read from the entity here; list filtering, list labelling and the
 * update guard each compute it from StartTime, EndTime and Status against local DateTime.Now.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using RedLockNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Service.Dto.Admin;
using QuaviNia.XTime.Shop.Service.Manager;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Service
{
    /// <summary>
    /// 积分商城活动管理服务
    /// </summary>
    [Authorize]
    public class ShopPointsMallActivityAdminAppService : ApplicationService, IShopPointsMallActivityAdminAppService
    {
        private readonly ISitesRepository _sitesRepository;

        private readonly IGoodsSkuRepository _goodsSkuRepository;

        private readonly IGoodsRepository _goodsRepository;

        private readonly IPointsMallActivityRepository _pointsMallActivityRepository;

        /// <summary>
        /// 积分活动
        /// </summary>
        private readonly PointsMallActivityManager _pointsMallActivityManager;

        /// <summary>
        /// Goods rows of an activity, keyed by ActivityId, carrying ReleaseCount, RemainderCount,
        /// Points and Money per SKU.
        /// </summary>
        private readonly IPointsMallActivityGoodsRepository _pointsMallActivityGoodsRepository;

        /// <summary>
        /// 积分活动商品
        /// </summary>
        private readonly PointsMallActivityGoodsManager _pointsMallActivityGoodsManager;

        /// <summary>
        /// Links an activity to order ids; read only by the statistics method to find which orders
        /// belong to an activity.
        /// </summary>
        private readonly IPointsMallActivityOrderRepository _pointsMallActivityOrderRepository;

        /// <summary>
        /// Used only by the statistics method, to load the linked orders and filter them by payment
        /// status.
        /// </summary>
        private readonly IOrdersRepository _ordersRepository;

        private readonly ILogger<ShopPointsMallActivityAdminAppService> _logger;

        public ShopPointsMallActivityAdminAppService(ISitesRepository sitesRepository, IGoodsSkuRepository goodsSkuRepository, IGoodsRepository goodsRepository, IPointsMallActivityRepository pointsMallActivityRepository, PointsMallActivityManager pointsMallActivityManager, IPointsMallActivityGoodsRepository pointsMallActivityGoodsRepository, PointsMallActivityGoodsManager pointsMallActivityGoodsManager, IPointsMallActivityOrderRepository pointsMallActivityOrderRepository, IOrdersRepository ordersRepository, ILogger<ShopPointsMallActivityAdminAppService> logger)
        {
            _sitesRepository = sitesRepository;
            _goodsSkuRepository = goodsSkuRepository;
            _goodsRepository = goodsRepository;
            _pointsMallActivityRepository = pointsMallActivityRepository;
            _pointsMallActivityManager = pointsMallActivityManager;
            _pointsMallActivityGoodsRepository = pointsMallActivityGoodsRepository;
            _pointsMallActivityGoodsManager = pointsMallActivityGoodsManager;
            _pointsMallActivityOrderRepository = pointsMallActivityOrderRepository;
            _ordersRepository = ordersRepository;
            _logger = logger;
        }

        /// <summary>
        /// 分页获取积分商城活动列表
        /// </summary>
        [UnitOfWork]
        public async Task<PagedResultDto<GetShopPointsMallActivityPageResponseDto>> GetShopPointsMallActivityPageAsync(GetShopPointsMallActivityPageRequestDto input)
        {
            // Returned as is when the site code matches no site or when any step throws, so both
            // cases reach the caller with TotalCount 0.
            var response = new PagedResultDto<GetShopPointsMallActivityPageResponseDto>();
            try
            {
                // The site is resolved by code first, and its Code then scopes the activity query
                // to that site.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                if (site is null)
                {
                    return response;
                }

                // PageSize becomes MaxResultCount and the offset comes from the request's own
                // GetSkipCount, which PageBy applies below.
                var requestDto = new PagedAndSortedResultRequestDto()
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };
                // The keyword filter is added only for a non-empty keyword and matches any
                // activity whose Name contains it.
                var query = (await _pointsMallActivityRepository.GetQueryableAsync())
                    .Where(x => x.SiteCode == site.Code)
                    .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword!));
                // Example with now at 10:00 and Status NOMAL: 09:00–12:00 is active, 11:00–12:00
                // is unstart, 07:00–08:00 is Ended. A start equal to now, or an end equal to now,
                // still counts as active. An activity whose status is neither NOMAL nor REVOKE, or
                // whose times fit none of the three windows, appears only when no ActivityType is
                // given.
                if (input.ActivityType.HasValue)
                {
                    switch (input.ActivityType)
                    {
                        case ProbabilityGamesType.active:
                            query = query.Where(x => x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now && x.Status == XTime.Enum.Status.NOMAL);
                            break;
                        case ProbabilityGamesType.unstart:
                            query = query.Where(x => x.StartTime > DateTime.Now && x.EndTime > DateTime.Now && x.Status == XTime.Enum.Status.NOMAL);
                            break;
                        case ProbabilityGamesType.Ended:
                            query = query.Where(x => x.StartTime < DateTime.Now && x.EndTime < DateTime.Now && x.Status == XTime.Enum.Status.NOMAL);
                            break;
                        case ProbabilityGamesType.revoke:
                            query = query.Where(x => x.Status == XTime.Enum.Status.REVOKE);
                            break;
                    }
                }

                // Counted on the filtered query before paging, so TotalCount is the full number of
                // matches, not the size of this page.
                var count = query.Count();
                // Newest CreateTime first. Paging runs in the query, and ToList materializes the
                // page before the mapping, which then runs in memory.
                var list = query.OrderByDescending(x => x.CreateTime)
                    .PageBy(requestDto)
                    .ToList().Select(x =>
                    {
                        var shopPointsMallActivityModel = ObjectMapper.Map<PointsMallActivity, GetShopPointsMallActivityPageResponseDto>(x);
                        return shopPointsMallActivityModel!;
                    }).ToList();

                // Goods rows for every activity on the page are loaded in one query, then grouped
                // in memory per activity.
                if (list.Count > 0)
                {
                    var ActivityIds = list.Select(x => x.Id).ToList();
                    var ActivityGoods = await _pointsMallActivityGoodsRepository.GetListAsync(x => ActivityIds.Contains(x.ActivityId));

                    list.ForEach(x =>
                    {
                        // Sums ReleaseCount over the activity's goods rows: rows releasing 10 and
                        // 5 give 15, and an activity with no goods rows gets 0.
                        x.ReleaseTotalCount = ActivityGoods.Where(u => u.ActivityId == x.Id).ToList().Sum(a => a.ReleaseCount);
                        // The label uses the same rules as the filter above; if no branch matches,
                        // ActivityType keeps whatever the mapper set.
                        if (x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now && x.Status == XTime.Enum.Status.NOMAL)
                            x.ActivityType = ProbabilityGamesType.active;
                        else if (x.StartTime > DateTime.Now && x.EndTime > DateTime.Now && x.Status == XTime.Enum.Status.NOMAL)
                            x.ActivityType = ProbabilityGamesType.unstart;
                        else if (x.StartTime < DateTime.Now && x.EndTime < DateTime.Now && x.Status == XTime.Enum.Status.NOMAL)
                            x.ActivityType = ProbabilityGamesType.Ended;
                        else if (x.Status == XTime.Enum.Status.REVOKE)
                            x.ActivityType = ProbabilityGamesType.revoke;
                    });
                }

                // The response is replaced only after the whole query succeeds.
                response = new PagedResultDto<GetShopPointsMallActivityPageResponseDto>
                {
                    Items = list,
                    TotalCount = count
                };
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed; the caller receives the empty response
                // created at the start.
                _logger.LogError(e, "分页获取积分商城活动列表异常！");
            }

            return response;
        }



        /// <summary>
        /// 添加积分商城活动
        /// </summary>
        [UnitOfWork]
        public async Task<CreateShopPointsMallActivityResponseDto> CreateShopPointsMallActivityAsync(CreateShopPointsMallActivityRequestDto input)
        {
            // Stays at its default if the SKU list is empty, a time conflict is found, or an
            // exception occurs; in each case nothing is kept.
            var response = new CreateShopPointsMallActivityResponseDto();
            try
            {
                // An activity with no SKUs is refused before any query or write.
                if (input.ShopGoodSku.Count == 0)
                {
                    return response;
                }
                #region 规则校验

                var SkuIds = input.ShopGoodSku.Select(x => x.SkuId).ToList();
                var ShopPointsMallActivity = await _pointsMallActivityRepository.GetQueryableAsync();
                var ShopPointsMallActivityGoods = await _pointsMallActivityGoodsRepository.GetQueryableAsync();
                // One pair per goods row of every activity, so an activity with three SKUs appears
                // three times.
                var JoinResult = ShopPointsMallActivity.Join(ShopPointsMallActivityGoods,
                    activity => activity.Id,
                    activityGoods => activityGoods.ActivityId,
                    (activity, activityGoods) => new { Activity = activity, ActivityGoods = activityGoods });

                // Conflict candidates are NOMAL activities that have not ended yet and hold any
                // requested SKU; revoked or already ended activities never block.
                var ShopPointsMallActivityList = JoinResult.Where(x => x.Activity.EndTime > DateTime.Now
                                                                       && SkuIds.Contains(x.ActivityGoods.SkuId)
                                                                       && x.Activity.Status == XTime.Enum.Status.NOMAL).ToList();

                if (ShopPointsMallActivityList.Count > 0)
                {
                    foreach (var item in input.ShopGoodSku)
                    {
                        var ShopPointsMallActivityList1 = ShopPointsMallActivityList.Where(u => u.ActivityGoods.SkuId == item.SkuId).ToList();
                        if (ShopPointsMallActivityList1.Count > 0)
                        {
                            foreach (var it in ShopPointsMallActivityList1)
                            {
                                // Two windows intersect when each starts no later than the other
                                // ends. Existing 1–10 against new 10–20 gives 1 <= 20 and 10 >=
                                // 10, a conflict, so touching endpoints count. Against new 11–20,
                                // 10 >= 11 fails and the SKU is free. The first conflict aborts
                                // the whole request before anything is written.
                                if (it.Activity.StartTime <= input.EndTime && it.Activity.EndTime >= input.StartTime)
                                {
                                    return response;
                                }
                            }
                        }
                    }
                }

                #endregion

                // The manager builds the entity from the input, and InsertAsync returns the entity
                // whose Id is then checked before goods rows are attached.
                var pointsMallActivityModel = await _pointsMallActivityManager.CreateAsync(input.SiteCode, input.Name, input.StartTime, input.EndTime, input.IsDirectBuy, input.LimitCount, input.Status);
                pointsMallActivityModel = await _pointsMallActivityRepository.InsertAsync(pointsMallActivityModel);
                if (pointsMallActivityModel.Id != Guid.Empty)
                {
                    // Goods joined to their SKUs gives the names needed for the goods rows. A
                    // requested SKU id with no SKU row, or with no matching goods, is dropped
                    // without error.
                    var GoodsGoodsSKU = await _goodsRepository.GetQueryableAsync();
                    var GoodsGoodsSKU1 = await _goodsSkuRepository.GetQueryableAsync();
                    var GoodsGoodsSKUResult = GoodsGoodsSKU.Join(GoodsGoodsSKU1,
                        goods => goods.Id,
                        goodsSku => goodsSku.GoodsId,
                        (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku });
                    var GoodsGoodsSKUResultList = GoodsGoodsSKUResult.Where(x => SkuIds.Contains(x.GoodSku.Id)).ToList();
                    if (GoodsGoodsSKUResultList.Count > 0)
                    {
                        // The goods rows are collected here and written in a single batch after
                        // the loop.
                        List<PointsMallActivityGoods> insertmoimportmodel = new();
                        foreach (var item in GoodsGoodsSKUResultList)
                        {
                            // If the input lists the same SKU twice, only the first entry's
                            // ReleaseCount, Points and Money are used.
                            var shopGoodSku = input.ShopGoodSku.Where(x => x.SkuId == item.GoodSku.Id).FirstOrDefault();
                            if (shopGoodSku is not null)
                            {
                                // The same ReleaseCount is passed in two argument positions, so
                                // both of those manager inputs start equal for a new row.
                                var pointsMallActivityGoodsModel = await _pointsMallActivityGoodsManager.CreateAsync(input.SiteCode, pointsMallActivityModel!.Id, item.Goods.Id,
                                                                                                     item.Goods.Name!, item.GoodSku.Id, item.GoodSku.Name!,
                                                                                                     shopGoodSku.ReleaseCount, shopGoodSku.ReleaseCount, shopGoodSku.Points, shopGoodSku.Money);
                                insertmoimportmodel.Add(pointsMallActivityGoodsModel);
                            }
                        }

                        await _pointsMallActivityGoodsRepository.InsertManyAsync(insertmoimportmodel);
                    }
                }

                // Result depends only on the activity insert, so it is true even when no requested
                // SKU matched and no goods rows were written.
                response = new CreateShopPointsMallActivityResponseDto
                {
                    Result = pointsMallActivityModel.Id != Guid.Empty
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "添加积分商城活动异常！");
                if (CurrentUnitOfWork != null)
                {
                    // Rolling back the ambient unit of work discards the activity and goods
                    // inserts made before the exception.
                    await CurrentUnitOfWork.RollbackAsync();
                }
            }
            return response;
        }

        /// <summary>
        /// 修改未开始的积分活动
        /// </summary>
        [UnitOfWork]
        public async Task<UpdateShopPointsMallActivityResponseDto> UpdateShopPointsMallActivityAsync(Guid id, UpdateShopPointsMallActivityRequestDto input)
        {
            // Left at its default whenever a guard refuses the edit or an exception occurs.
            var response = new UpdateShopPointsMallActivityResponseDto();
            try
            {
                // The activity is loaded by id; an unknown id returns the default response.
                var shopPointsMallActivityModel = (await _pointsMallActivityRepository.GetListAsync(x => x.Id == id)).FirstOrDefault();
                if (shopPointsMallActivityModel == null)
                {
                    return response;
                }

                #region 规则校验

                // The guards use the same state rules as the list, so only an activity still
                // before its start (the unstart state) gets past all three checks below.
                if (shopPointsMallActivityModel.StartTime <= DateTime.Now && shopPointsMallActivityModel.EndTime >= DateTime.Now && shopPointsMallActivityModel.Status == XTime.Enum.Status.NOMAL)
                {
                    // 已经生效的积分活动无法修改
                    return response;
                }

                if (shopPointsMallActivityModel.StartTime < DateTime.Now && shopPointsMallActivityModel.EndTime < DateTime.Now && shopPointsMallActivityModel.Status == XTime.Enum.Status.NOMAL)
                {
                    // 已经结束的积分活动无法修改
                    return response;
                }

                if (shopPointsMallActivityModel.Status == XTime.Enum.Status.REVOKE)
                {
                    // 已经撤销的积分活动无法修改
                    return response;
                }

                // An empty SKU list is refused here, before the update and the goods replacement
                // below run.
                if (input.ShopGoodSku.Count == 0)
                {
                    return response;
                }

                var SkuIds = input.ShopGoodSku.Select(x => x.SkuId).ToList();
                var ShopPointsMallActivity = await _pointsMallActivityRepository.GetQueryableAsync();
                var ShopPointsMallActivityGoods = await _pointsMallActivityGoodsRepository.GetQueryableAsync();
                var JoinResult = ShopPointsMallActivity.Join(ShopPointsMallActivityGoods,
                    activity => activity.Id,
                    activityGoods => activityGoods.ActivityId,
                    (activity, activityGoods) => new { Activity = activity, ActivityGoods = activityGoods });

                // Same conflict query as in create, except the activity being edited is excluded
                // so its own current goods rows do not block it.
                var ShopPointsMallActivityList = JoinResult.Where(x => x.Activity.EndTime > DateTime.Now
                                                                       && SkuIds.Contains(x.ActivityGoods.SkuId)
                                                                       && x.Activity.Id != id
                                                                       && x.Activity.Status == XTime.Enum.Status.NOMAL).ToList();

                if (ShopPointsMallActivityList.Count > 0)
                {
                    foreach (var item in input.ShopGoodSku)
                    {
                        var ShopPointsMallActivityList1 = ShopPointsMallActivityList.Where(u => u.ActivityGoods.SkuId == item.SkuId).ToList();
                        if (ShopPointsMallActivityList1.Count > 0)
                        {
                            foreach (var it in ShopPointsMallActivityList1)
                            {
                                // Same inclusive overlap rule as in create, applied to the new
                                // window from the input.
                                if (it.Activity.StartTime <= input.EndTime && it.Activity.EndTime >= input.StartTime)
                                {
                                    return response;
                                }
                            }
                        }
                    }
                }
                #endregion

                // The manager changes the loaded entity in place, including Status from the input,
                // and the repository then writes it.
                await _pointsMallActivityManager.UpdateAsync(shopPointsMallActivityModel, input.Name, input.StartTime, input.EndTime, input.IsDirectBuy, input.LimitCount, input.Status);
                await _pointsMallActivityRepository.UpdateAsync(shopPointsMallActivityModel);

                // Goods rows are replaced wholesale: all existing rows are deleted and new ones
                // are built from the input, so earlier counts are not carried over.
                var shopPointsMallActivityGoods = await _pointsMallActivityGoodsRepository.GetListAsync(x => x.ActivityId == shopPointsMallActivityModel.Id);
                if (shopPointsMallActivityGoods.Count > 0)
                {
                    await _pointsMallActivityGoodsRepository.DeleteManyAsync(shopPointsMallActivityGoods);
                }

                var GoodsGoodsSKU = await _goodsRepository.GetQueryableAsync();
                var GoodsGoodsSKU1 = await _goodsSkuRepository.GetQueryableAsync();
                var GoodsGoodsSKUResult = GoodsGoodsSKU.Join(GoodsGoodsSKU1,
                    goods => goods.Id,
                    goodsSku => goodsSku.GoodsId,
                    (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku });

                // Requested SKU ids with no joined goods row are skipped, as in create.
                var GoodsGoodsSKUResultList = GoodsGoodsSKUResult.Where(x => SkuIds.Contains(x.GoodSku.Id)).ToList();
                if (GoodsGoodsSKUResultList.Count > 0)
                {
                    List<PointsMallActivityGoods> insertPointsMallActivityGoods = new();
                    foreach (var item in GoodsGoodsSKUResultList)
                    {
                        // As in create, duplicate SKU entries in the input resolve to the first
                        // one.
                        var shopGoodSku = input.ShopGoodSku.Where(x => x.SkuId == item.GoodSku.Id).FirstOrDefault();
                        if (shopGoodSku is not null)
                        {
                            var pointsMallActivityGoodsModel = await _pointsMallActivityGoodsManager.CreateAsync(shopPointsMallActivityModel.SiteCode, shopPointsMallActivityModel.Id, item.Goods.Id,
                                                                                            item.Goods.Name!, item.GoodSku.Id, item.GoodSku.Name!,
                                                                                            shopGoodSku.ReleaseCount, shopGoodSku.ReleaseCount, shopGoodSku.Points, shopGoodSku.Money);
                            insertPointsMallActivityGoods.Add(pointsMallActivityGoodsModel);
                        }
                    }

                    await _pointsMallActivityGoodsRepository.InsertManyAsync(insertPointsMallActivityGoods);
                }

                // Result is true once the writes finish, even if every requested SKU was skipped
                // and the activity now has no goods rows.
                response = new UpdateShopPointsMallActivityResponseDto
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "修改未开始的积分活动异常！");
                if (CurrentUnitOfWork != null)
                {
                    // Rolling back undoes the entity update, the goods deletion and any inserts
                    // made before the exception.
                    await CurrentUnitOfWork.RollbackAsync();
                }
            }

            return response;
        }



        /// <summary>
        /// 获取单个积分活动信息
        /// </summary>
        [UnitOfWork]
        public async Task<GetShopPointsMallActivityResponseDto> GetShopPointsMallActivityAsync(Guid id)
        {
            // Returned empty for an unknown id or on any exception.
            var response = new GetShopPointsMallActivityResponseDto();
            try
            {
                var shopPointsMallActivity = await _pointsMallActivityRepository.GetListAsync(x => x.Id == id);
                var shopPointsMallActivityModel = shopPointsMallActivity.FirstOrDefault();
                if (shopPointsMallActivityModel == null)
                {
                    return response;
                }
                // The mapper fills the activity fields; the SKU list is attached below only when
                // matching goods rows exist.
                var result = ObjectMapper.Map<PointsMallActivity, GetShopPointsMallActivityResponseDto>(shopPointsMallActivityModel);

                var shopPointsMallActivityGoods = await _pointsMallActivityGoodsRepository.GetListAsync(x => x.ActivityId == shopPointsMallActivityModel.Id);
                if (shopPointsMallActivityGoods.Count > 0)
                {
                    // Distinct SKU ids keep the join filter short when the same SKU appears in
                    // several goods rows.
                    var SkuIds = shopPointsMallActivityGoods.Select(x => x.SkuId).Distinct().ToList();
                    var GoodsGoodsSKU = await _goodsRepository.GetQueryableAsync();
                    var GoodsGoodsSKU1 = await _goodsSkuRepository.GetQueryableAsync();
                    var GoodsGoodsSKUResult = GoodsGoodsSKU.Join(GoodsGoodsSKU1,
                        goods => goods.Id,
                        goodsSku => goodsSku.GoodsId,
                        (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku });

                    var GoodsGoodsSKUResultList = GoodsGoodsSKUResult.Where(x => SkuIds.Contains(x.GoodSku.Id)).ToList();
                    if (GoodsGoodsSKUResultList.Count > 0)
                    {
                        List<ShopGoodSkuDto> ShopGoodSkuDtos = new();
                        foreach (var item in GoodsGoodsSKUResultList)
                        {
                            // A row is included only if both SkuId and GoodsId match, so a goods
                            // row whose stored GoodsId no longer equals the SKU's goods is left
                            // out.
                            var shopGoodSkuModel = shopPointsMallActivityGoods.Where(x => x.SkuId == item.GoodSku.Id && x.GoodsId == item.Goods.Id).FirstOrDefault();
                            if (shopGoodSkuModel is not null)
                            {
                                // Price, Specifications and Stock come from the current SKU, while
                                // ReleaseCount, Money and Points come from the activity's own
                                // goods row.
                                ShopGoodSkuDtos.Add(new ShopGoodSkuDto()
                                {
                                    GoodsId = item.Goods.Id,
                                    GoodsName = item.Goods.Name,
                                    SkuId = item.GoodSku.Id,
                                    SkuName = item.GoodSku.Name,
                                    Price = item.GoodSku.Price,
                                    Specifications = item.GoodSku.Specifications,
                                    Stock = item.GoodSku.Stock,
                                    ReleaseCount = shopGoodSkuModel.ReleaseCount,
                                    Money = shopGoodSkuModel.Money,
                                    Points = shopGoodSkuModel.Points,
                                });
                            }
                        }

                        // When nothing matches, ShopGoodSkuDto keeps whatever the mapper set.
                        result.ShopGoodSkuDto = ShopGoodSkuDtos;
                    }
                }

                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取单个积分活动信息异常！");
            }

            return response;
        }
        #region 积分活动的操作
        /// <summary>
        /// 撤销积分活动
        /// </summary>
        [UnitOfWork]
        public async Task<UpdateShopPointsMallActivityStatusResponseDto> UpdateShopPointsMallActivityStatusAsync(Guid id, UpdateShopPointsMallActivityStatusRequestDto input)
        {
            // Result stays at its default for an unknown id or on an exception.
            var response = new UpdateShopPointsMallActivityStatusResponseDto();

            try
            {
                var shopPointsMallActivityModel = (await _pointsMallActivityRepository.GetListAsync(x => x.Id == id)).FirstOrDefault();
                if (shopPointsMallActivityModel == null)
                {
                    return response;
                }

                // input.Status is applied as given, with no check of the current state; with
                // REVOKE, the list and update methods then treat the activity as revoked.
                await _pointsMallActivityManager.UpdateStatus(shopPointsMallActivityModel, input.Status);
                await _pointsMallActivityRepository.UpdateAsync(shopPointsMallActivityModel);
                response = new UpdateShopPointsMallActivityStatusResponseDto
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "撤销积分活动异常！");
            }

            return response;
        }
        #endregion


        /// <summary>
        /// 积分活动统计数据
        /// </summary>
        [UnitOfWork]
        public async Task<GetShopPointsMallActivityDataResponseDto> GetShopPointsMallActivityDataAsync(Guid id)
        {
            // Returned empty for an unknown id or on any exception.
            var response = new GetShopPointsMallActivityDataResponseDto();
            try
            {
                var shopPointsMallActivity = await _pointsMallActivityRepository.GetListAsync(x => x.Id == id);
                var shopPointsMallActivityModel = shopPointsMallActivity.FirstOrDefault();
                if (shopPointsMallActivityModel == null)
                {
                    return response;
                }

                // Identity and time window are copied directly; the count and money fields keep
                // their defaults unless goods rows or paid orders are found below.
                GetShopPointsMallActivityDataResponseDto result = new()
                {
                    Id = shopPointsMallActivityModel.Id,
                    Name = shopPointsMallActivityModel.Name,
                    StartTime = shopPointsMallActivityModel.StartTime,
                    EndTime = shopPointsMallActivityModel.EndTime
                };

                var shopPointsMallActivityGoods = await _pointsMallActivityGoodsRepository.GetListAsync(x => x.ActivityId == shopPointsMallActivityModel.Id);
                if (shopPointsMallActivityGoods.Count > 0)
                {
                    // ExchangeCount is released minus remaining. Rows (release 10, remaining 4)
                    // and (5, 5) give released 15 and remaining 9, so 6 were exchanged.
                    result.RemainderCount = shopPointsMallActivityGoods.Sum(x => x.RemainderCount);
                    result.ExchangeCount = shopPointsMallActivityGoods.Sum(x => x.ReleaseCount) - shopPointsMallActivityGoods.Sum(x => x.RemainderCount);
                }

                // Orders are found through the link table, then only those with
                // PaymentStatusType.支付成功 are counted.
                var shopPointsMallActivityOrders = await _pointsMallActivityOrderRepository.GetListAsync(x => x.ActivityId == shopPointsMallActivityModel.Id);
                if (shopPointsMallActivityOrders.Count > 0)
                {
                    var ActivityOrderIds = shopPointsMallActivityOrders.Select(x => x.OrderId).ToList();
                    var shopOrders = await _ordersRepository.GetListAsync(x => ActivityOrderIds.Contains(x.Id) && x.PaymentStatus == PaymentStatusType.支付成功);
                    if (shopOrders.Count > 0)
                    {
                        // TotalUser counts distinct CreatorId values: three paid orders placed by
                        // two creators give 2 users and 3 orders. TotalOrderMoney sums
                        // TotalPayMoney over the same paid orders.
                        result.TotalUser = shopOrders.DistinctBy(x => x.CreatorId).Count();
                        result.TotalOrder = shopOrders.Count();
                        result.TotalOrderMoney = shopOrders.Sum(x => x.TotalPayMoney);
                    }
                }

                response = result;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, and the caller receives the empty
                // response.
                _logger.LogError(e, "积分活动统计数据异常！");
            }

            return response;
        }
    }
}
