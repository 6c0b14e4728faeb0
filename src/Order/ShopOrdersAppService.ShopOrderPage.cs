/*
 * Builds one page of the current user's orders for one site and channel, grouped as total orders
 * that hold sub-orders that hold goods lines. The site and channel are checked first. Then the
 * total orders, their sub-orders and their goods lines are loaded in three steps, and each step
 * ends with an empty page if it finds nothing. The rows are joined in memory with optional
 * marketing records and filtered by keyword, date, delivery type and status. Paging counts
 * distinct total orders, not joined rows. Each total order on the page is then rebuilt into nested
 * DTOs, with group-buy progress added where it applies.
 */
using System.Dynamic;
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Site.Site;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.ObjectMapping;

namespace QuaviNia.XTime.Shop.Order;

public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
{
        /// <summary>
    /// 商家订单列表
    /// </summary>
    [HttpGet]
    public async Task<PagedResultDto<TotalOrdersPageResponseDto>> GetShopOrderPageListAsync(TotalOrdersPageRequestDto input)
    {
        // Both lookups only check that the codes exist. A missing site or channel throws before
        // any order data is read; the entities found are not used later.
        var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
        if (site == null) throw new DataNotExistsErrorException("site");
        var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode);
        if (channel == null) throw new DataNotExistsErrorException("channel");
        var result = new PagedResultDto<TotalOrdersPageResponseDto>();
        var items = new List<TotalOrdersPageResponseDto>();
        // Only total orders created by the current user with the requested category, site and
        // channel are kept. Type is matched only when the request supplies one.
        var totalOrdersQueryable = await _totalOrdersRepository.GetQueryableAsync();
        totalOrdersQueryable = totalOrdersQueryable.Where(x => x.CreatorId == CurrentUser.Id
                                                               && (int)x.Category == (int)input.OrderCategory
                                                               && x.SiteCode == input.SiteCode &&
                                                               x.ChannelCode == input.ChannelCode)
            .WhereIf(input.Type != null, x => (int?)x.Type == (int?)input.Type);
        // Despite its name, this list holds the full total-order entities, not only their ids.
        // Later joins and the header fields read from these entities.
        var ids = totalOrdersQueryable.ToList();
        if (ids.Any())
        {
            var totalOrdersQueryableIds = ids.Select(x => x.Id).ToList();
            // Sub-orders are loaded by their parent total-order ids, and goods lines are then
            // loaded by sub-order id. If either list is empty, the method returns an empty page
            // with TotalCount 0.
            var orders = await _ordersRepository.GetListAsync(x => totalOrdersQueryableIds.Contains(x.TotalOrderId));
            if (orders.Any())
            {
                var ordersQueryableIds = orders.Select(x => x.Id).ToList();
                var orderGoods = await _orderGoodsRepository.GetListAsync(x => ordersQueryableIds.Contains(x.OrderId));
                if (orderGoods.Any())
                {
                    // Converts the one-based page index into a skip count. PageIndex 3 with
                    // PageSize 10 gives 20, and PageIndex 0 gives -10, which is clamped to 0.
                    var skipIndex = (input.PageIndex - 1) * input.PageSize;
                    skipIndex = skipIndex > 0 ? skipIndex : 0;
                    var marketings = await _marketingRepository.GetQueryableAsync();
                    // ids, orders and orderGoods are in-memory lists, so this is a LINQ-to-objects
                    // join, and the marketing queryable is enumerated during it. The group join
                    // with DefaultIfEmpty is a left join. Goods lines with no MarketingId, or with
                    // no matching marketing record, still appear with Marketings set to null.
                    var orderResult =
                        from totalOrders in ids
                        join o in orders
                            on totalOrders.Id equals o.TotalOrderId
                        join og in orderGoods
                            on o.Id equals og.OrderId
                        join m in marketings
                            on og.MarketingId equals (Guid?)m.Id into leftMarketings
                        from m in leftMarketings.DefaultIfEmpty()
                        select new { TotalOrders = totalOrders, Orders = o, OrdersGoods = og, Marketings = m };
                    // Every filter is combined with AND and runs in memory. A row passes the
                    // keyword filter if the keyword is a substring of the sub-order message,
                    // remark or number, the total order number, or the goods name.
                    var queryable = orderResult
                        .WhereIf(!input.Keyword.IsNullOrWhiteSpace(),
                            x => (x.Orders.Message != null && x.Orders.Message.Contains(input.Keyword)) ||
                                 (x.TotalOrders.TotalNo != null && x.TotalOrders.TotalNo.Contains(input.Keyword)) ||
                                 (x.Orders.Remark != null && x.Orders.Remark.Contains(input.Keyword)) ||
                                 (x.Orders.No != null && x.Orders.No.Contains(input.Keyword)) ||
                                 (x.OrdersGoods.GoodsName != null &&
                                  x.OrdersGoods.GoodsName.Contains(input.Keyword)))
                        .WhereIf(input.OrderCreateDateStart != null && input.OrderCreateDateEnd != null,
                            x => x.TotalOrders.CreationTime >= input.OrderCreateDateStart &&
                                 x.TotalOrders.CreationTime <= input.OrderCreateDateEnd)
                        .WhereIf(input.OrderCreateDateRange == 1,
                            x => x.TotalOrders.CreationTime >= DateTime.Now.AddMonths(-1) &&
                                 x.TotalOrders.CreationTime <= DateTime.Now)
                        .WhereIf(input.OrderCreateDateRange == 2,
                            x => x.TotalOrders.CreationTime >= DateTime.Now.AddMonths(-3) &&
                                 x.TotalOrders.CreationTime <= DateTime.Now)
                        .WhereIf(input.OrderCreateDateRange == 3,
                            x => x.TotalOrders.CreationTime >= DateTime.Now.AddMonths(-6) &&
                                 x.TotalOrders.CreationTime <= DateTime.Now)
                        .WhereIf(input.DeliveryType != null,
                            x => x.Orders.Type == input.DeliveryType)
                        .WhereIf(input.Status != null,
                            x => x.Orders.Status == input.Status);
                    // Each total order yields one joined row per goods line. Selecting its id and
                    // applying Distinct collapses these rows to one entry per total order. The
                    // rows are sorted by creation time, newest first, before the ids are taken.
                    var res = queryable.ToList().OrderByDescending(s => s.TotalOrders.CreationTime)
                        .Select(x => x.TotalOrders.Id).Distinct().ToList();
                    // The total is the number of distinct total orders that passed the filters,
                    // counted before paging. The client sees the full match count, not the page
                    // size.
                    result.TotalCount = res.Count();
                    // Only this slice of total-order ids is turned into DTOs. The group-buy
                    // queries below are limited to these ids.
                    var totalOrderIds = res.Skip(skipIndex).Take(input.PageSize).ToList();
                    if (totalOrderIds.Count > 0)
                    {
                        //查询拼团订单
                        var groupBuyOrders =
                            await _marketingGroupBuyOrderRepository.GetListAsync(x =>
                                totalOrderIds.Contains(x.TotalOrderId));
                        // groupBuyOrders links this page's total orders to their group buys.
                        // groupBuyAll then loads every participant order in those groups, so
                        // members that fall outside the page or outside the filter are also
                        // counted.
                        var groupBuyIds = groupBuyOrders.Select(x => x.GroupBuyId).ToList();
                        var groupBuyAll = await _marketingGroupBuyOrderRepository.GetListAsync(x =>
                            groupBuyIds.Contains(x.GroupBuyId));
                        //查询拼团
                        var groupBuys =
                            await _marketingGroupBuyRepository.GetListAsync(x => groupBuyIds.Contains(x.Id));
                        foreach (var totalOrderId in totalOrderIds)
                        {
                            // queryable is deferred, so the whole filter pipeline runs again for
                            // each total order. Only the rows that passed the filters come back.
                            // When a keyword matches only some goods names, a sub-order lists only
                            // its matching goods lines.
                            var totalOrdersData = queryable.Where(x => x.TotalOrders.Id == totalOrderId).ToList();
                            if (totalOrdersData.Any())
                            {
                                // All rows for one total-order id share the same parent entity.
                                // The header fields are therefore copied from the first row.
                                var item = new TotalOrdersPageResponseDto()
                                {
                                    Id = totalOrdersData[0].TotalOrders.Id,
                                    AfterSaleStatus = totalOrdersData[0].TotalOrders.AfterSaleStatus,
                                    CreateTime = totalOrdersData[0].TotalOrders.CreationTime,
                                    Status = totalOrdersData[0].TotalOrders.Status,
                                    TotalOrderNo = totalOrdersData[0].TotalOrders.TotalNo,
                                    TotalPayMoney = totalOrdersData[0].TotalOrders.TotalPayMoney,
                                    UsedPoints = totalOrdersData[0].TotalOrders.UsedPoints,
                                    Type = totalOrdersData[0].TotalOrders.Type,
                                };
                                // A total order is treated as part of at most one group buy here.
                                // FirstOrDefault takes the first link row if several exist.
                                var shopMarketingGroupBuyOrder =
                                    groupBuyOrders.FirstOrDefault(x => x.TotalOrderId == totalOrderId);
                                if (shopMarketingGroupBuyOrder != null)
                                {
                                    item.GroupBuyId = shopMarketingGroupBuyOrder.GroupBuyId;
                                    var shopMarketingGroupBuy =
                                        groupBuys.FirstOrDefault(x => x.Id == shopMarketingGroupBuyOrder.GroupBuyId);
                                    if (shopMarketingGroupBuy != null)
                                    {
                                        // The remaining count is the group size minus the number
                                        // of participant orders, floored at zero. GroupNumber 5
                                        // with 3 orders gives 2, and with 6 orders gives 0.
                                        var count = groupBuyAll.Count(x => x.GroupBuyId == shopMarketingGroupBuyOrder.GroupBuyId);
                                        item.GroupBuyRemainderCount =
                                            shopMarketingGroupBuy.GroupNumber - count <= 0
                                                ? 0
                                                : shopMarketingGroupBuy.GroupNumber - count;
                                    }
                                }

                                // The list has one sub-order per joined row, so the same sub-order
                                // repeats once for each of its goods lines. The next line removes
                                // the duplicates by id before building the sub-order DTOs.
                                var orderInfoDistinct = totalOrdersData.Select(x => x.Orders).ToList();
                                if (orderInfoDistinct.Count > 0)
                                {
                                    var ordersQueryOrderIds = orderInfoDistinct.Select(x => x.Id).Distinct().ToList();
                                    if (ordersQueryOrderIds.Count > 0)
                                    {
                                        var shopOrders = new List<ShopOrderInfoDto>();
                                        foreach (var orderId in ordersQueryOrderIds)
                                        {
                                            // These rows are one sub-order's goods lines. The
                                            // sub-order fields are copied from the first row,
                                            // because every row carries the same sub-order entity.
                                            var ordersQuery = totalOrdersData.Where(x => x.Orders.Id == orderId)
                                                .ToList();
                                            if (ordersQuery.Count > 0)
                                            {
                                                var shopOrder = new ShopOrderInfoDto()
                                                {
                                                    Id = ordersQuery[0].Orders.Id,
                                                    AfterSaleStatus = ordersQuery[0].Orders.AfterSaleStatus,
                                                    Message = ordersQuery[0].Orders.Message,
                                                    OrderNo = ordersQuery[0].Orders.No,
                                                    Remark = ordersQuery[0].Orders.Remark,
                                                    Status = ordersQuery[0].Orders.Status,
                                                    TotalPayMoney = ordersQuery[0].Orders.TotalPayMoney,
                                                    UsedPoints = ordersQuery[0].Orders.UsedPoints,
                                                    Type = ordersQuery[0].Orders.Type
                                                };
                                                var shopOrderGoods = new List<ShopOrderGoodsDto>();
                                                // Each joined row becomes one goods DTO. If a goods
                                                // line matched more than one marketing record in the
                                                // left join, it would appear once per match.
                                                foreach (var a in ordersQuery)
                                                {
                                                    var orderGoodsItem = new ShopOrderGoodsDto()
                                                    {
                                                        Id = a.OrdersGoods.Id,
                                                        UsedPoints = a.OrdersGoods.UsedPoints,
                                                        AfterSaleStatus = a.OrdersGoods.AfterSaleStatus,
                                                        ActualPrice = a.OrdersGoods.ActualPrice,
                                                        Count = a.OrdersGoods.Count,
                                                        EquityCard = a.OrdersGoods.EquityCard,
                                                        EquityCardPrice = a.OrdersGoods.EquityCardPrice,
                                                        GoodsId = a.OrdersGoods.GoodsId,
                                                        GoodsName = a.OrdersGoods.GoodsName,
                                                        OrderId = a.OrdersGoods.OrderId,
                                                        OrderStatus = a.OrdersGoods.OrderStatus,
                                                        PointsDeductionMoney = a.OrdersGoods.PointsDeductionMoney,
                                                        Price = a.OrdersGoods.Price,
                                                        PromotionMoney = a.OrdersGoods.PromotionMoney,
                                                        SKUId = a.OrdersGoods.SKUId,
                                                        SKUName = a.OrdersGoods.SKUName,
                                                        SKUThumb = a.OrdersGoods.SKUThumb,
                                                        Specifications = a.OrdersGoods.Specifications,
                                                        Type = a.OrdersGoods.Type,
                                                        IsGift = a.OrdersGoods.IsGift,
                                                        OrderGoodsType = a.OrdersGoods.OrderGoodsType,
                                                        Title = a.OrdersGoods.Title,
                                                    };
                                                    // MarketingId is copied only when the goods line has
                                                    // one. Otherwise the DTO keeps its default value.
                                                    if (a.OrdersGoods.MarketingId.HasValue)
                                                        orderGoodsItem.MarketingId = a.OrdersGoods.MarketingId.Value;
                                                    //营销信息
                                                    if (a.Marketings != null)
                                                    {
                                                        // Marketing details are mapped through the
                                                        // configured object mapper, and only when the left
                                                        // join found a record.
                                                        orderGoodsItem.MarketingInfo =
                                                            ObjectMapper.Map<Marketing.Marketing, MarketingInfoDto>(a.Marketings);
                                                    }

                                                    shopOrderGoods.Add(orderGoodsItem);
                                                }

                                                // The goods list is attached before the sub-order is
                                                // added. Every sub-order that had matching rows
                                                // therefore carries at least one goods line.
                                                shopOrder.ShopOrderGoods = shopOrderGoods;
                                                shopOrders.Add(shopOrder);
                                            }
                                        }

                                        // ShopOrder is left unset when no sub-order rows were
                                        // found. With the rows from the filter this cannot happen,
                                        // because every row has a sub-order.
                                        item.ShopOrder = shopOrders;
                                    }
                                }

                                items.Add(item);
                            }
                        }
                    }
                }
            }
        }

        // items stays empty when any loading stage found nothing or the page is past the end.
        // TotalCount still reports the full filtered count in the past-the-end case.
        return new PagedResultDto<TotalOrdersPageResponseDto>(result.TotalCount, items);
    }
}
