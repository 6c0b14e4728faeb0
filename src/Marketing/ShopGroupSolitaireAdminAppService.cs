/*
 * Serves the admin view of group solitaire campaigns: a paged list per site, a revoke action, a
 * detail view with totals, and a paged list of paid orders for one campaign. A campaign's
 * displayed state is not stored. It is derived from its StartTime/EndTime window against the
 * current clock, its IsPublic flag and its Status, and the same rules are used both to filter
 * queries and to label rows. Campaigns link to orders through group solitaire order rows, and only
 * orders whose PaymentStatus is Paid count towards any total. Every method catches all exceptions,
 * logs them, and returns the default or partially built response instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// 群接龙管理
/// </summary>
[Authorize]
public class ShopGroupSolitaireAdminAppService : ApplicationService, IShopGroupSolitaireAdminAppService
{
    /// <summary>
    /// Injected repositories and the manager are only read from the fields and shared by all
    /// methods; no method keeps state between calls.
    /// </summary>
    private readonly ISitesRepository _sitesRepository;
    private readonly IGroupSolitaireRepository _groupSolitaireRepository;
    private readonly IUsersRepository _usersRepository;
    private readonly IGroupSolitaireOrderRepository _groupSolitaireOrderRepository;
    private readonly IOrdersRepository _ordersRepository;
    private readonly GroupSolitaireManager _groupSolitaireManager;
    private readonly IGroupSolitaireGoodsRepository _groupSolitaireGoodsRepository;
    private readonly IOrderGoodsRepository _orderGoodsRepository;
    private readonly ILogger<ShopGroupSolitaireAdminAppService> _logger;


    public ShopGroupSolitaireAdminAppService(ISitesRepository sitesRepository,
        IGroupSolitaireRepository groupSolitaireRepository, IUsersRepository usersRepository,
        IGroupSolitaireOrderRepository groupSolitaireOrderRepository, IOrdersRepository ordersRepository,
        GroupSolitaireManager groupSolitaireManager, IGroupSolitaireGoodsRepository groupSolitaireGoodsRepository,
        IOrderGoodsRepository orderGoodsRepository, ILogger<ShopGroupSolitaireAdminAppService> logger)
    {
        _sitesRepository = sitesRepository;
        _groupSolitaireRepository = groupSolitaireRepository;
        _usersRepository = usersRepository;
        _groupSolitaireOrderRepository = groupSolitaireOrderRepository;
        _ordersRepository = ordersRepository;
        _groupSolitaireManager = groupSolitaireManager;
        _groupSolitaireGoodsRepository = groupSolitaireGoodsRepository;
        _orderGoodsRepository = orderGoodsRepository;
        _logger = logger;
    }


    /// <summary>
    /// 分页获取群接龙列表
    /// </summary>
    [UnitOfWork]
    public async Task<PagedResultDto<GetShopGroupSolitairePageResponseDto>> GetShopGroupSolitairePageAsync(
        GetShopGroupSolitairePageRequestDto input)
    {
        // Starts as an empty page, so an unknown site, an early return or a caught exception all
        // give the caller no items and a TotalCount of 0.
        var response = new PagedResultDto<GetShopGroupSolitairePageResponseDto>();

        try
        {
            //获取站点信息
            var siteModel = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode)
                .ConfigureAwait(false);
            // An unknown SiteCode is treated as "nothing to show" rather than an error.
            if (siteModel == null)
            {
                return response;
            }

            // Converts the request's page size and the skip value from GetSkipCount into the ABP
            // paging request used by PageBy below.
            var requestDto = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };

            IQueryable<GroupSolitaire> query = await _groupSolitaireRepository.GetQueryableAsync()
                .ConfigureAwait(false);

            // Always restricts to the resolved site; the title filter is added only when Keyword
            // is non-empty, so an empty keyword matches every title.
            query = query
                .Where(x => x.SiteCode == siteModel.Code)
                .WhereIf(!string.IsNullOrEmpty(input.Keyword),
                    x => x.Title.Contains(input.Keyword)
                );

            // A null type applies no state filter, so every campaign of the site is listed
            // regardless of time, visibility or status.
            if (input.GroupSolitaireType != null)
            {
                switch (input.GroupSolitaireType)
                {
                    //进行中
                    case GroupSolitaireType.Ongoing:
                        // Ongoing means the current time lies inside the window, inclusive at both
                        // ends, and the campaign is public and Normal. For example, a window of
                        // 1st–10th queried on the 10th still matches.
                        query = query.Where(x =>
                            x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now && x.IsPublic == true &&
                            x.Status == Status.Normal);
                        break;
                    //未开始
                    case GroupSolitaireType.NotBegun:
                        // Not begun requires both start and end to be later than now.
                        query = query.Where(x =>
                            x.StartTime > DateTime.Now && x.EndTime > DateTime.Now && x.IsPublic == true &&
                            x.Status == Status.Normal);
                        break;
                    //已结束
                    case GroupSolitaireType.End:
                        // Ended requires both start and end to be strictly earlier than now; the
                        // clock is read again here at query time.
                        query = query.Where(x =>
                            x.StartTime < DateTime.Now && x.EndTime < DateTime.Now && x.IsPublic == true &&
                            x.Status == Status.Normal);
                        break;
                    //隐藏
                    case GroupSolitaireType.Hidden:
                        // Hidden ignores the time window entirely: any non-public Normal campaign
                        // matches.
                        query = query.Where(x => x.IsPublic == false && x.Status == Status.Normal);
                        break;
                    //已撤销
                    case GroupSolitaireType.Revoked:
                        // Revoked matches only public campaigns with Status Disabled, so a
                        // campaign that is both non-public and Disabled matches none of these five
                        // filters.
                        query = query.Where(x => x.IsPublic == true && x.Status == Status.Disabled);
                        break;
                }
            }

            // The count is taken before ordering and paging, so TotalCount reflects all matches
            // and not just the current page.
            var count = query.Count();
            // Newest CreateTime comes first. ToList materializes the page before mapping, so the
            // ObjectMapper runs in memory rather than inside the query.
            var list = query.OrderByDescending(x => x.CreateTime)
                .PageBy(requestDto)
                .ToList()
                .Select(x =>
                {
                    var result = ObjectMapper.Map<GroupSolitaire, GetShopGroupSolitairePageResponseDto>(x);
                    return result;
                })
                .ToList();

            // Related data for the whole page is fetched in three batched queries (users, link
            // rows, paid orders) instead of one query per row.
            if (list.Count > 0)
            {
                //获取团长信息
                var DistributionUserIds = list.Select(x => x.DistributionUserId).ToList();
                var userList = await _usersRepository.GetListAsync(x => DistributionUserIds.Contains(x.Id))
                    .ConfigureAwait(false);

                //查询群接龙绑定的商品
                var GroupSolitaireIds = list.Select(x => x.Id).ToList();
                var shopGroupSolitaireOrderList = await _groupSolitaireOrderRepository
                    .GetListAsync(x => GroupSolitaireIds.Contains(x.GroupSolitaireId))
                    .ConfigureAwait(false);

                //查询已支付的订单信息
                var shopOrderIds = shopGroupSolitaireOrderList.Select(x => x.OrderId).Distinct().ToList();
                // Only Paid orders are loaded, so link rows that point to unpaid orders drop out
                // of the counts below.
                var shopOrderList = await _ordersRepository
                    .GetListAsync(x => shopOrderIds.Contains(x.Id) && x.PaymentStatus == PaymentStatus.Paid)
                    .ConfigureAwait(false);

                list.ForEach(x =>
                {
                    //获取下单用户昵称
                    x.DistributionUserName =
                        userList.Where(u => u.Id == x.DistributionUserId).ToList()?.FirstOrDefault()?.Name;


                    // Re-derives the state in memory with the same rules as the filters above. The
                    // first matching branch wins, and if none matches, GroupSolitaireType keeps
                    // whatever value the mapper gave it.
                    if (x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now && x.IsPublic &&
                        x.Status == Status.Normal)
                        //进行中
                        x.GroupSolitaireType = GroupSolitaireType.Ongoing;
                    else if (x.StartTime > DateTime.Now && x.EndTime > DateTime.Now && x.IsPublic &&
                             x.Status == Status.Normal)
                        //未开始
                        x.GroupSolitaireType = GroupSolitaireType.NotBegun;
                    else if (x.StartTime < DateTime.Now && x.EndTime < DateTime.Now && x.IsPublic &&
                             x.Status == Status.Normal)
                        //已结束
                        x.GroupSolitaireType = GroupSolitaireType.End;
                    else if (x.IsPublic == false && x.Status == Status.Normal)
                        //已隐藏
                        x.GroupSolitaireType = GroupSolitaireType.Hidden;
                    else if (x.IsPublic && x.Status == Status.Disabled)
                        //已撤销
                        x.GroupSolitaireType = GroupSolitaireType.Revoked;

                    // Distinct order ids per campaign, so an order linked by several rows, such as
                    // several SKUs, is counted once.
                    var shopGroupSolitaireOrderIds = shopGroupSolitaireOrderList
                        .Where(o => o.GroupSolitaireId == x.Id)
                        .Select(a => a.OrderId)
                        .Distinct()
                        .ToList();

                    // Example: link rows for order A twice and order B once, with B unpaid, give
                    // an OrderCount of 1.
                    x.OrderCount = shopOrderList
                        .Where(o => shopGroupSolitaireOrderIds.Contains(o.Id))
                        .ToList()
                        .Count;
                });
            }

            // The response is replaced only after every step succeeded; any exception leaves the
            // empty page from the start.
            response = new PagedResultDto<GetShopGroupSolitairePageResponseDto>
            {
                Items = list,
                TotalCount = count
            };
        }
        catch (Exception e)
        {
            // The exception is swallowed after logging; callers cannot tell a failure from an
            // empty result.
            _logger.LogError(e, "分页获取群接龙列表异常！");
        }

        return response;
    }


    /// <summary>
    /// 群接龙撤销
    /// </summary>
    [UnitOfWork]
    public async Task<UpdateShopGroupSolitaireStatusResponseDto>
        UpdateShopGroupSolitaireStatusAsync(Guid id)
    {
        // The default response is returned unchanged whenever the campaign is not revoked or an
        // error occurs.
        var response = new UpdateShopGroupSolitaireStatusResponseDto();
        try
        {
            // Only a campaign that is currently ongoing, by the same rule as the list's Ongoing
            // filter, can be revoked. Not-begun, ended, hidden or already-revoked campaigns fall
            // through to the default response.
            var shopGroupSolitaireModel =
                (await _groupSolitaireRepository
                    .GetListAsync(x => x.StartTime <= DateTime.Now && x.EndTime >= DateTime.Now && x.IsPublic == true &&
                                       x.Status == Status.Normal && x.Id == id)
                    .ConfigureAwait(false)).FirstOrDefault();

            if (shopGroupSolitaireModel == null)
            {
                return response;
            }
            else
            {
                // The manager changes the entity's status first, and UpdateAsync then persists the
                // changed entity, so this order of the two calls matters.
                await _groupSolitaireManager.UpdateStatusAsync(shopGroupSolitaireModel, Status.Disabled)
                    .ConfigureAwait(false);

                await _groupSolitaireRepository.UpdateAsync(shopGroupSolitaireModel)
                    .ConfigureAwait(false);

                // Result is set to true only after both awaited calls completed without throwing.
                response = new UpdateShopGroupSolitaireStatusResponseDto()
                {
                    Result = true,
                };
            }
        }
        catch (Exception e)
        {
            // A failed revoke is logged and reported through the default response, without
            // rethrowing.
            _logger.LogError(e, "群接龙撤销异常！");
        }

        return response;
    }


    /// <summary>
    /// 获取群接龙详情
    /// </summary>
    [UnitOfWork]
    public async Task<GetShopGroupSolitaireResponseDto> GetShopGroupSolitaireAsync(Guid id)
    {
        // An empty detail object is returned for a missing id or any caught exception.
        var response = new GetShopGroupSolitaireResponseDto();

        try
        {
            var shopGroupSolitaireList = (await _groupSolitaireRepository
                .GetListAsync(x => x.Id == id).ConfigureAwait(false));
            var shopGroupSolitaireModel = shopGroupSolitaireList.FirstOrDefault();
            if (shopGroupSolitaireModel == null)
            {
                return response;
            }

            var result =
                ObjectMapper.Map<GroupSolitaire, GetShopGroupSolitaireResponseDto>(shopGroupSolitaireModel);

            //查询群接龙团长详情
            var user = (await _usersRepository
                    .GetListAsync(x => x.Id == shopGroupSolitaireModel.DistributionUserId)
                    .ConfigureAwait(false))
                .FirstOrDefault();
            // When the campaign's DistributionUserId has no matching user, DistributionUserName
            // keeps the mapped value.
            if (user != null)
                //获取下单用户昵称
                result.DistributionUserName = user.Name;

            //查询群接龙绑定的商品
            var shopGroupSolitaireGoods = await _groupSolitaireGoodsRepository
                .GetListAsync(x => x.GroupSolitaireId == shopGroupSolitaireModel.Id).ConfigureAwait(false);
            // Goods are counted by distinct GoodsId, so one item bound with three SKUs counts as
            // 1.
            result.ShopGoodsCount = shopGroupSolitaireGoods.DistinctBy(x => x.GoodsId).ToList().Count;

            //查询已支付的订单信息
            var shopGroupSolitaireOrderGoods = await _groupSolitaireOrderRepository
                .GetListAsync(x => x.GroupSolitaireId == shopGroupSolitaireModel.Id).ConfigureAwait(false);

            // The campaign's link rows are joined to orders on OrderId so that only rows belonging
            // to Paid orders are kept.
            var shopOrdersQueryable = await _ordersRepository.GetQueryableAsync().ConfigureAwait(false);
            var query = shopGroupSolitaireOrderGoods
                .Join(shopOrdersQueryable,
                    shopGroupSolitaireOrder => shopGroupSolitaireOrder.OrderId,
                    shopOrders => shopOrders.Id,
                    (shopGroupSolitaireOrder, shopOrders) => new
                    {
                        ShopGroupSolitaireOrder = shopGroupSolitaireOrder,
                        ShopOrders = shopOrders
                    });

            var ShopGroupSolitaireOrderList = query
                .Where(x => x.ShopOrders.PaymentStatus == PaymentStatus.Paid)
                .ToList()
                .Select(x => x.ShopGroupSolitaireOrder)
                .ToList();

            // With no paid rows, OrderCount and OrderMoney keep the values produced by the mapper.
            if (ShopGroupSolitaireOrderList.Count > 0)
            {
                //获取群接龙总订单数量
                result.OrderCount = ShopGroupSolitaireOrderList.DistinctBy(x => x.OrderId).ToList().Count;


                // Total sales are summed per link row, using the order line that matches its
                // order, goods and SKU; each row costs one query. Example: rows whose lines cost
                // 30 and 45 give 75, and a row with no matching line adds nothing.
                decimal OrderMoney = 0;
                foreach (var item in ShopGroupSolitaireOrderList)
                {
                    var shopOrderGoods = (await _orderGoodsRepository
                        .GetListAsync(x => x.OrderId == item.OrderId &&
                                           x.GoodsId == item.GoodsId && x.SKUId == item.SkuId)
                        .ConfigureAwait(false)).FirstOrDefault();
                    
                    if (shopOrderGoods != null)
                    {
                        OrderMoney += shopOrderGoods.ActualPrice;
                    }
                }

                //获取群接单总交易额
                result.OrderMoney = OrderMoney;
            }

            //获取分销数据
            result.CommissionMoney = 0;

            // The built result replaces the empty response only when every step succeeded.
            response = result;
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, and the caller receives the empty detail object.
            _logger.LogError(e, "获取群接龙详情异常！");
        }

        return response;
    }


    /// <summary>
    /// 获取群接龙订单列表
    /// </summary>
    [UnitOfWork]
    public async Task<PagedResultDto<GetShopGroupSolitaireOrdersPageResponseDto>> GetShopGroupSolitaireOrdersAsync(
        GetShopGroupSolitaireOrdersPageRequestDto input)
    {
        // Stays an empty page for a missing campaign, no paid orders, or any caught exception.
        var response = new PagedResultDto<GetShopGroupSolitaireOrdersPageResponseDto>();
        try
        {
            var shopGroupSolitaireList = await _groupSolitaireRepository
                .GetListAsync(x => x.Id == input.Id).ConfigureAwait(false);


            var shopGroupSolitaireModel = shopGroupSolitaireList.FirstOrDefault();
            // An unknown campaign id returns the empty page without touching the order data.
            if (shopGroupSolitaireModel == null)
                return response;

            // PageIndex is 1-based here: PageIndex 3 with PageSize 10 gives a skip of 20. Zero or
            // negative results are clamped to 0, so they show the first page.
            var skip = (input.PageIndex - 1) * input.PageSize;
            skip = skip > 0 ? skip : 0;

            // These defaults are what the response carries when there are no paid rows.
            var count = 0;
            var data = new List<GetShopGroupSolitaireOrdersPageResponseDto>();

            //查询群接龙绑定的商品
            var shopGroupSolitaireOrderGoods = await _groupSolitaireOrderRepository
                .GetListAsync(x => x.GroupSolitaireId == shopGroupSolitaireModel.Id)
                .ConfigureAwait(false);

            var shopOrdersQueryable = await _ordersRepository.GetQueryableAsync().ConfigureAwait(false);
            var query = shopGroupSolitaireOrderGoods
                .Join(shopOrdersQueryable,
                    shopGroupSolitaireOrder => shopGroupSolitaireOrder.OrderId,
                    shopOrders => shopOrders.Id,
                    (shopGroupSolitaireOrder, shopOrders) => new
                    {
                        ShopGroupSolitaireOrder = shopGroupSolitaireOrder,
                        ShopOrders = shopOrders
                    });

            // Rows are sorted by PayDate, newest first, before projecting. Distinct below keeps
            // the order in which ids are first seen, so pages list the most recently paid orders
            // first.
            var ShopGroupSolitaireOrderList = query
                .Where(x => x.ShopOrders.PaymentStatus == PaymentStatus.Paid)
                .OrderByDescending(x => x.ShopOrders.PayDate)
                .ToList()
                .Select(x => x.ShopGroupSolitaireOrder)
                .ToList();

            if (ShopGroupSolitaireOrderList.Count > 0)
            {
                //获取订单总条数
                count = ShopGroupSolitaireOrderList.Select(x => x.OrderId).Distinct().ToList().Count;
                //分页获取订单IDS
                var orderIds = ShopGroupSolitaireOrderList.Select(x => x.OrderId).Distinct().Skip(skip)
                    .Take(input.PageSize)
                    .ToList();

                // An empty id list here means the skip ran past the last order, which gives an
                // empty page that still carries the full count.
                if (orderIds.Count > 0)
                {
                    // 查询订单基本信息
                    var orderList = await _ordersRepository.GetListAsync(x => orderIds.Contains(x.Id))
                        .ConfigureAwait(false);

                    //查询订单用户昵称
                    var userIds = orderList.Select(x => x.CreatorId).ToList();
                    // The order's CreatorId is treated as the buying user's id when looking up
                    // names.
                    var userList = await _usersRepository.GetListAsync(x => userIds.Contains(x.Id))
                        .ConfigureAwait(false);

                    //循环处理订单数据
                    foreach (var orderId in orderIds)
                    {
                        //处理订单基本信息
                        var ShopGroupSolitaireOrders = new GetShopGroupSolitaireOrdersPageResponseDto();
                        // If the order row is missing, the entry is still added with only its
                        // goods and amount filled in.
                        var order = orderList.Where(x => x.Id == orderId).ToList().FirstOrDefault();
                        if (order != null)
                        {
                            ShopGroupSolitaireOrders.OrderId = order.Id;
                            ShopGroupSolitaireOrders.OrderNo = order.No;

                            var user = userList.Where(x => x.Id == order.CreatorId).ToList().FirstOrDefault();
                            if (user != null)
                            {
                                ShopGroupSolitaireOrders.UserId = user.Id;
                                ShopGroupSolitaireOrders.UserName = user.Name;
                            }
                        }

                        // These are the paid link rows of this order, taken from the already
                        // filtered list; no extra query is needed.
                        var orderGoodsSkus = ShopGroupSolitaireOrderList.Where(x => x.OrderId == orderId).ToList();
                        if (orderGoodsSkus.Count > 0)
                        {
                            //获取订单商品信息
                            var OrderGoods = new List<ShopGroupSolitaireOrderGoods>();

                            foreach (var orderGoodsSku in orderGoodsSkus)
                            {
                                // Order lines are matched by order and SKU only, and the first
                                // match is taken; rows with no matching line are skipped.
                                var shopOrderGoods = (await _orderGoodsRepository
                                    .GetListAsync(x =>
                                        x.OrderId == orderGoodsSku.OrderId && x.SKUId == orderGoodsSku.SkuId)
                                    .ConfigureAwait(false)).FirstOrDefault();
                                if (shopOrderGoods != null)
                                {
                                    OrderGoods.Add(
                                        ObjectMapper.Map<OrderGoods, ShopGroupSolitaireOrderGoods>(shopOrderGoods));
                                }
                            }

                            ShopGroupSolitaireOrders.GroupSolitaireOrderGoods = OrderGoods;
                        }

                        // The null-conditional check covers entries where no goods list was set,
                        // which leaves OrderMoney at its default. Otherwise it sums ActualPrice
                        // over the mapped lines.
                        if (ShopGroupSolitaireOrders.GroupSolitaireOrderGoods?.Count > 0)
                        {
                            ShopGroupSolitaireOrders.OrderMoney = ShopGroupSolitaireOrders.GroupSolitaireOrderGoods
                                .Sum(x => x.ActualPrice);
                        }

                        // Every page id yields an entry, even when neither the order nor its goods
                        // were found.
                        data.Add(ShopGroupSolitaireOrders);
                    }
                }
            }


            response = new PagedResultDto<GetShopGroupSolitaireOrdersPageResponseDto>
            {
                Items = data,
                TotalCount = count
            };
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, so the caller receives the empty page.
            _logger.LogError(e, "群接龙订单列表异常！");
        }

        return response;
    }
}
