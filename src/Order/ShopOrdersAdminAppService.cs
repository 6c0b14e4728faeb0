/*
 * Serves the admin side of a shop's orders: a filtered, paged order list, a per-user order list,
 * an order detail view, and changes to an order's status, remark, price and delivery address, plus
 * closing an unpaid order. The list, detail and close methods read the SiteCode request header to
 * limit work to one site, and most update and detail methods turn off the soft-delete filter so
 * removed rows still load. Order, goods and total-order changes go through TotalOrderManager and
 * are then saved through the matching repository. A cancel request calls CloseOrderAsync, which
 * restocks groupon activity goods and cancels the order, and then asks LinkedMall to cancel the
 * distribution trade. A price change spreads the new paid total across the order's goods in
 * proportion to their pre-adjustment amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RedLockNet;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order.Dto.Admin;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Supplier;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.User;
using MarketingType = QuaviNia.XTime.Shop.Marketing.Enum.MarketingType;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// Every public method requires an authenticated caller through [Authorize]; site scoping comes
    /// from the SiteCode request header, not from the caller's identity.
    /// </summary>
    [Authorize]
    public class ShopOrdersAdminAppService : ApplicationService, IShopOrdersAdminAppService
    {
        /// <summary>
        /// Used as _dataFilter.Disable&lt;ISoftDelete&gt;() around lookups, so soft-deleted orders,
        /// goods and addresses are returned for the scope of that using block and can still be read
        /// or changed.
        /// </summary>
        private readonly IDataFilter _dataFilter;
        private readonly IShopGoodsAdminAppService _shopGoodsAdminAppService;

        private readonly ITotalOrdersRepository _totalOrdersRepository;
        private readonly IOrdersRepository _ordersRepository;
        private readonly IOrderPaymentsRepository _orderPaymentsRepository;
        private readonly IOrderInvoicesRepository _orderInvoicesRepository;
        private readonly IOrderGrouponRepository _orderGrouponRepository;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly IOrderAddressesRepository _orderAddressesRepository;

        private readonly IAfterSalesOrdersRepository _afterSalesOrdersRepository;
        private readonly OrderManager _orderManager;
        private readonly OrderGoodsManager _orderGoodsManager;
        private readonly OrderAddressManager _orderAddressManager;
        private readonly OrderPaymentManager _orderPaymentManager;
        private readonly OrderLogisticsManager _orderLogisticsManager;
        private readonly OrderAdjustPriceLogManager _orderAdjustPriceLogManager;
        private readonly IOrderLogisticsRepository _orderLogisticsRepository;
        private readonly IOrderAdjustPriceLogRepository _orderAdjustPriceLogRepository;

        private readonly IChannelsRepository _channelRepository;
        private readonly IUserCouponsRepository _userCouponsRepository;
        private readonly IMarketingRepository _marketingRepository;
        private readonly IMarketingActivityGoodsRepository _marketingGoodsRepository;
        private readonly IEquityCardDistributionUserRelationshipRepository _relationshipRepository;
        private readonly IEquityCardsRepository _equityCardsRepository;
        private readonly IUserAddressesRepository _userAddressesRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserLoginsRepository _userLoginRepository;
        private readonly IUserLoginProvidersRepository _userLoginsProviderKeysRepository;

        private readonly ILinkedMallMainOrderRepository _linkedMallMainOrderRepository;
        private readonly ILinkedMallProcureGoodsRepository _linkedMallProcureGoodsRepository;
        private readonly IGoodsRepository _goodsRepository;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IDistributedLockFactory _distributedLockFactory;
        private readonly ILogisticsCompaniesRepository _logisticsRepository;
        private readonly ISitesRepository _sitesRepository;
        private readonly ISupplierRepository _supplierRepository;
        /// <summary>
        /// Applies status, remark, money, delivery and finish-time changes to order, goods and
        /// total-order entities; callers then persist each entity with the matching repository's
        /// UpdateAsync or UpdateManyAsync.
        /// </summary>
        private readonly TotalOrderManager _totalOrderManager;
        private readonly MarketingActivityGoodsManager _marketingGoodsManager;

        private readonly ILogger<ShopOrdersAdminAppService> _logger;

        /// <summary>
        /// Read once per service instance from configuration key LinkedMallConfig:DistributorId;
        /// the cancel path sends this same value as both TenantId and DistributorId.
        /// </summary>
        private readonly string DistributorId = ConfigHelper.Configuration["LinkedMallConfig:DistributorId"];

        /// <summary>
        /// The constructor only stores the injected dependencies; no work or validation happens
        /// here.
        /// </summary>
        public ShopOrdersAdminAppService(ISitesRepository sitesRepository, IOrdersRepository ordersRepository, IOrderPaymentsRepository orderPaymentsRepository,
            IOrderInvoicesRepository orderInvoicesRepository, IOrderGrouponRepository orderGrouponRepository, IOrderGoodsRepository orderGoodsRepository,
            IOrderAddressesRepository orderAddressesRepository, IUsersRepository usersRepository, IGoodsRepository goodsRepository,
            IShopGoodsAdminAppService shopGoodsAdminAppService, OrderManager orderManager, OrderGoodsManager orderGoodsManager,
            OrderAddressManager orderAddressManager, OrderPaymentManager orderPaymentManager, IUserAddressesRepository userAddressesRepository,
            IDistributedLockFactory distributedLockFactory, IUserLoginsRepository identityUserLoginRepository,
            IUserLoginProvidersRepository userLoginsProviderKeysRepository, ILogger<ShopOrdersAdminAppService> logger,
            IHttpContextAccessor httpContextAccessor, IEquityCardsRepository equityCardsRepository, ISupplierRepository supplierRepository,
            ITotalOrdersRepository totalOrdersRepository, ILogisticsCompaniesRepository logisticsRepository, OrderLogisticsManager orderLogisticsManager,
            IOrderLogisticsRepository orderLogisticsRepository, IDataFilter dataFilter, OrderAdjustPriceLogManager orderAdjustPriceLogManager,
            IOrderAdjustPriceLogRepository orderAdjustPriceLogRepository, IUserCouponsRepository userCouponsRepository, TotalOrderManager totalOrderManager,
            IMarketingRepository marketingRepository, IMarketingActivityGoodsRepository marketingGoodsRepository,
            MarketingActivityGoodsManager marketingGoodsManager, IChannelsRepository channelRepository,
             IAfterSalesOrdersRepository afterSalesOrdersRepository, ILinkedMallMainOrderRepository linkedMallMainOrderRepository,
            ILinkedMallProcureGoodsRepository linkedMallProcureGoodsRepository, IEquityCardDistributionUserRelationshipRepository relationshipRepository)
        {
            _sitesRepository= sitesRepository;
            _ordersRepository= ordersRepository;
            _orderPaymentsRepository= orderPaymentsRepository;
            _orderInvoicesRepository= orderInvoicesRepository;
            _orderGrouponRepository= orderGrouponRepository;
            _orderGoodsRepository= orderGoodsRepository;
            _shopGoodsAdminAppService= shopGoodsAdminAppService;
            _orderAddressesRepository= orderAddressesRepository;
            _usersRepository= usersRepository;
            _goodsRepository = goodsRepository;
            _orderManager= orderManager;
            _orderGoodsManager= orderGoodsManager;
            _orderAddressManager= orderAddressManager;
            _orderPaymentManager= orderPaymentManager;
            _userAddressesRepository= userAddressesRepository;
            _distributedLockFactory= distributedLockFactory;
            _userLoginRepository = identityUserLoginRepository;
            _userLoginsProviderKeysRepository = userLoginsProviderKeysRepository;
            _logger = logger;
            _httpContextAccessor = httpContextAccessor;
            _equityCardsRepository = equityCardsRepository;
            _supplierRepository = supplierRepository;
            _totalOrdersRepository = totalOrdersRepository;
            _logisticsRepository= logisticsRepository;
            _orderLogisticsManager= orderLogisticsManager;
            _orderLogisticsRepository= orderLogisticsRepository;
            _dataFilter= dataFilter;
            _orderAdjustPriceLogManager = orderAdjustPriceLogManager;
            _orderAdjustPriceLogRepository = orderAdjustPriceLogRepository;
            _userCouponsRepository = userCouponsRepository;
            _totalOrderManager = totalOrderManager;
            _marketingRepository = marketingRepository;
            _marketingGoodsRepository = marketingGoodsRepository;
            _marketingGoodsManager= marketingGoodsManager;
            _channelRepository= channelRepository;
            _afterSalesOrdersRepository = afterSalesOrdersRepository;
            _linkedMallMainOrderRepository= linkedMallMainOrderRepository;
            _linkedMallProcureGoodsRepository = linkedMallProcureGoodsRepository;
            _relationshipRepository = relationshipRepository;
        }

        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<PagedResultDto<OrdersPageResponseDto>> GetOrdersPageAsync(OrdersPageRequestDto input)
        {
            // Builds one filtered query, counts it, then loads a page sorted by CreationTime,
            // newest first, and enriches only those page rows in memory with logistics, goods,
            // supplier, marketing and after-sales data. Time filter in the query: with neither
            // StartTime nor EndTime every order passes; with both, TimeRange 1 compares
            // CreationTime and 2 compares PayTime, both bounds exclusive; with only one bound set,
            // or any other TimeRange value, no order matches.
            var response = new PagedResultDto<OrdersPageResponseDto>();
            // The header value overrides any SiteCode sent in input; a missing or blank header
            // throws ArgumentException before any query runs.
            var siteCode = _httpContextAccessor.HttpContext.Request.Headers["SiteCode"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(siteCode))
            {
                input.SiteCode = siteCode;
            }
            else
            {
                throw new ArgumentException("站点标识SiteCode不能为空！");
            }

            var basicInput = new PagedAndSortedResultRequestDto()
            {
                SkipCount = input.SkipCount,
                MaxResultCount = input.MaxResultCount
            };

            #region 渠道过滤判空参数
            Sites site = null;
            Channels channels = null;
            // The channel filter in the query combines EquipmentId, the site's UseSharingMall and
            // this flag. EquipmentId null: no channel restriction. EquipmentId 0: orders match
            // only when UseSharingMall is null, and then only on site.Channel. Any other
            // EquipmentId needs UseSharingMall set: if it is false, or no channel row has that
            // equipment, orders are limited to site.Channel; if it is true and such a channel
            // exists, orders from any channel pass. Example: EquipmentId 7, sharing true, channel
            // found, so no channel limit.
            bool IsExitEuipment = false;
            if (input.EquipmentId != null)
            {
                // The site is found by input.SiteId, not by the header site code, and only when
                // EquipmentId is given; otherwise site stays null.
                site = await _sitesRepository.FindAsync(x => x.Id == input.SiteId);

                var siteId = site?.Id;
                // True when at least one channel row pairs input.EquipmentId with the found site's
                // id; only the existence of a row matters, not its contents.
                IsExitEuipment = (await _channelRepository.GetListAsync(x => x.EuipmentId == input.EquipmentId
                && x.SitesId == siteId)).FirstOrDefault() == null ? false : true;
            }
            #endregion

            // Inner joins drop orders lacking an address, user or total order row; the equity
            // relationship is a left join, so a user with several relationship rows gives one
            // result row per relationship. Category Normal always passes, plus input.Category when
            // given, plus ChildOrder when AgencyOrderManagement is asked for. QueryType 2 keeps
            // only users with a relationship, QueryType 1 keeps only input.UserId. SearchType 0
            // skips the keyword; 1 to 6 look for KeyWord in order No, nickname, mobile, address
            // name, total order No or user id text; other values match nothing.
            var queryable = from order in await _ordersRepository.GetQueryableAsync()
                            join orderAddresse in await _orderAddressesRepository.GetQueryableAsync() on order.Id equals orderAddresse.OrderId
                            join user in await _usersRepository.GetQueryableAsync() on order.UserId equals user.Id
                            join totalOrder in await _totalOrdersRepository.GetQueryableAsync() on order.TotalOrderId equals totalOrder.Id
                            join equityCardDistributionUserRelationship in await _relationshipRepository.GetQueryableAsync() 
                                   on user.Id equals equityCardDistributionUserRelationship.UserId into equityRelationships
                            from equityCardDistributionUserRelationship in equityRelationships.DefaultIfEmpty()
                            where (order.Category == OrderCategory.Normal
                             || (input.Category != null && order.Category == input.Category)
                             || (input.Category != null && input.Category == OrderCategory.AgencyOrderManagement && order.Category == OrderCategory.ChildOrder))
                             //代下单过滤
                             && ((input.QueryType == 2 && equityCardDistributionUserRelationship != null)
                             || (input.QueryType != 2))
                             //选择时间
                             && ((input.StartTime == null && input.EndTime == null) || (input.StartTime != null && input.EndTime != null
                             && ((input.TimeRange == 1 && order.CreationTime > input.StartTime && order.CreationTime < input.EndTime)
                             || (input.TimeRange == 2 && order.PayTime > input.StartTime && order.PayTime < input.EndTime))))
                            //状态
                             && ((input.Status == null && input.DeliveryStatus == null) || (input.Status != null && input.Status == OrderStatus.Pay
                             && input.DeliveryStatus == DeliveryStatus.DeliveryWaiting && order.Status == OrderStatus.Pay
                            && (order.DeliveryStatus == DeliveryStatus.Normal || order.DeliveryStatus == DeliveryStatus.DeliveryParent))
                            || (input.Status != null && input.DeliveryStatus != null && input.Status != OrderStatus.Pay
                            && input.DeliveryStatus != DeliveryStatus.DeliveryWaiting && order.Status == input.Status && order.DeliveryStatus == input.DeliveryStatus)
                            || (input.Status != null && input.DeliveryStatus == null && order.Status == input.Status)
                            || (input.Status == null && input.DeliveryStatus != null && order.DeliveryStatus == input.DeliveryStatus))
                            //搜索框的类型
                            && ((input.SearchType == 1 && order.No.Contains(input.KeyWord))
                            || (input.SearchType == 2 && user.NickName.Contains(input.KeyWord))
                            || (input.SearchType == 3 && user.Mobile.Contains(input.KeyWord))
                            || (input.SearchType == 4 && orderAddresse.UserName.Contains(input.KeyWord))
                            || (input.SearchType == 5 && totalOrder.No.Contains(input.KeyWord))
                            || (input.SearchType == 6 && user.Id.ToString().Contains(input.KeyWord))
                            || input.SearchType == 0)
                             //用户ID
                             && ((input.QueryType == 1 && order.UserId == input.UserId) || (input.QueryType != 1))
                             //站点
                             && order.SiteCode == input.SiteCode
                             && (input.EquipmentId == null || input.EquipmentId == 0 || site.UseSharingMall != null)
                             //渠道
                             && (input.EquipmentId == null || (input.EquipmentId != null && input.EquipmentId != 0 && (site.UseSharingMall == false || !IsExitEuipment) && order.Channel == site.Channel)
                             || (input.EquipmentId == 0 && site.UseSharingMall == null && order.Channel == site.Channel)
                             || (input.EquipmentId != null && input.EquipmentId != 0 && site.UseSharingMall == true && IsExitEuipment))
                            select new OrdersPageResponseDto()
                            {
                                // Status filter in the where clause: with neither Status nor
                                // DeliveryStatus nothing is filtered; Pay with DeliveryWaiting
                                // selects Pay orders whose delivery status is Normal or
                                // DeliveryParent; both set, Status not Pay and DeliveryStatus not
                                // DeliveryWaiting, needs an exact match on both; only one set
                                // matches that field alone. A pair such as Pay with DeliveryParent
                                // fits no branch and returns no rows. GroupTuanLeader fields fall
                                // back to 0 and an empty string for users with no relationship
                                // row.
                                OrderId = order.Id,
                                No = order.No,
                                UserId = order.UserId,
                                AdjustMoney = order.AdjustMoney,
                                CreationTime = order.CreationTime,
                                Status = order.Status,
                                UserNickName = user.UserProfile.RealName,
                                UserName = orderAddresse.UserName,
                                PayType = order.PayType,
                                CouponPrice = order.CouponPrice,
                                DeliveryType = order.DeliveryType,
                                Freight = order.Freight,
                                OrderGoodsSkuCount = order.OrderGoodsSkuCount,
                                TotalMoney = order.TotalMoney,
                                TotalPayMoney = order.TotalPayMoney,
                                IntegralDeductionPrice = order.PointDeductionMoney,
                                Integral = order.Points,
                                Remark = order.Remark,
                                GroupTuanLeaderUserId = equityCardDistributionUserRelationship == null ? 0 : equityCardDistributionUserRelationship.DistributionUserId,
                                GroupTuanLeaderGrade = equityCardDistributionUserRelationship == null ? "" : equityCardDistributionUserRelationship.EquityCardName
                            };

            //数量
            var count = queryable.Count();
            // The page is cut after the full filter has run, and the count comes from the same
            // query without Skip and Take, so TotalCount is the unpaged number of rows.
            var orders = await AsyncExecuter.ToListAsync(queryable.OrderByDescending(x => x.CreationTime).
                Skip(input.SkipCount).Take(input.MaxResultCount));

            // Every lookup after this point is limited to the ids on the current page, so goods,
            // after-sales and logistics are fetched for at most MaxResultCount orders.
            var orderIds = orders.Select(x => x.OrderId).ToList();
            //物流信息
            var orderLogistics = await _orderLogisticsRepository.GetListAsync(x => x.Status != OrderLogisticsStatus.Cancel && orderIds.Contains(x.OrderId), false);

            #region 订单商品、订单售后、订单营销信息
            // Supplier and marketing are left joins, so goods without either still come back with
            // null in that slot. A MarketingId filter only narrows which goods are attached; it
            // runs after paging, so an order with no goods in that marketing stays on the page and
            // skips the goods enrichment below.
            var query = from goods in await _orderGoodsRepository.GetQueryableAsync()
                        join supplier in await _supplierRepository.GetQueryableAsync() on goods.SupplierId equals supplier.Id into supp
                        from supplier in supp.DefaultIfEmpty()
                        join marketing in await _marketingRepository.GetQueryableAsync() on goods.MarketingId equals (Guid?)marketing.Id into market
                        from marketing in market.DefaultIfEmpty()
                        where orderIds.Contains(goods.OrderId)
                    && (input.MarketingId == null || (marketing.Id == input.MarketingId && goods.MarketingId == input.MarketingId))
                        select new { Goods = goods, supplier, Marketings = marketing };

            var goodsList = await AsyncExecuter.ToListAsync(query);
            //售后单信息
            var shopAfterSalesOrderList = await _afterSalesOrdersRepository.GetListAsync(x => orderIds.Contains(x.OrderId)
            && x.SiteCode == input.SiteCode, false);
            #endregion            
            
            #region 数据处理
            // Works on the loaded page in memory, matching goods, logistics and after-sales to
            // each order by OrderId; no query runs inside this loop.
            orders?.ForEach(x =>
            {
                // HasLogistics becomes true when any non-cancelled logistics row exists for the
                // order; otherwise it keeps its default.
                if (orderLogistics.Any())
                {
                    var hasLogistics = orderLogistics.Where(o => o.OrderId == x.OrderId);
                    if (hasLogistics.Any())
                    {
                        x.HasLogistics = true;
                    }
                }
                // SupplierName and CouponPrice come from the order's first goods row, replacing
                // the order-level CouponPrice set by the projection; when goods come from several
                // suppliers only that first supplier name is shown.
                var orderGoodsItems = goodsList.Where(s => s.Goods.OrderId == x.OrderId).ToList();
                if (orderGoodsItems.Count > 0)
                {
                    x.SupplierName=orderGoodsItems[0].supplier?.Name;
                    x.CouponPrice = orderGoodsItems[0].Goods.CouponPrice;
                    x.GroupRedeems = 0;
                    var shopOrderGoodsDtos = new List<ShopOrderGoodsDto>();
                    foreach (var item in orderGoodsItems)
                    {
                        var shopOrderGoods = ObjectMapper.Map<OrderGoods, ShopOrderGoodsDto>(item.Goods);
                        if (item.Marketings != null)
                        {
                            shopOrderGoods.MarketingInfo = ObjectMapper.Map<QuaviNia.XTime.Shop.Marketing.Marketing, MarketingInfoDto>(item.Marketings);

                        }
                        // Only the first after-sales record with this order id and
                        // ShopOrderGoodsId is attached; further records for the same goods are not
                        // used here.
                        var shopAfterSales = shopAfterSalesOrderList.FirstOrDefault(a => a.OrderId == x.OrderId
                        && a.ShopOrderGoodsId == item.Goods.Id);
                        if (shopAfterSales != null)
                        {
                            shopOrderGoods.AfterSalesOrderInfo = ObjectMapper.Map<AfterSalesOrders, AfterSalesOrderInfo>(shopAfterSales);
                        }

                        shopOrderGoodsDtos.Add(shopOrderGoods);
                    }
                    // GroupRedeems then sums RefundMoney over goods whose after-sales is
                    // RefundSuccessed and of type OnlyRefund or SalesReturn; for example two such
                    // goods refunded 10 and 5.5 give 15.5, while a refund in any other status adds
                    // nothing.
                    x.ShopOrderGoodsDtos = shopOrderGoodsDtos;
                    // 获取制热订单的红利
                    x.GroupRedeems = x.ShopOrderGoodsDtos.Where(s =>
                            s.AfterSalesOrderInfo != null
                         && s.AfterSalesOrderInfo.AfterSaleStatus == AfterSaleStatus.RefundSuccessed
                         && (s.AfterSalesOrderInfo.AfterSaleType == AfterSaleType.OnlyRefund
                         || s.AfterSalesOrderInfo.AfterSaleType == AfterSaleType.SalesReturn))
                        .Sum(s => s.AfterSalesOrderInfo.RefundMoney);
                }

            });
            #endregion

            response.Items = orders;
            response.TotalCount = count;
            return response;
        }

        /// <summary>
        /// 修改订单状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<OrderCreateUpdateResponseDto> UpdateOrderStatusAsync(Guid orderId, UpdateOrderStatusRequestDto input)
        {
            // Result stays unset for a missing order, a disallowed transition, invalid logistics
            // input or a caught exception; only a finished update sets Result to true. Asking for
            // the status the order already has skips every change and still reports success.
            var response = new OrderCreateUpdateResponseDto();

            try
            {
                // With the soft-delete filter off for the whole body, FindAsync also returns a
                // soft-deleted order, so it can still change status.
                using (_dataFilter.Disable<ISoftDelete>())
                {
                    var order = await _ordersRepository.FindAsync(x => x.Id == orderId);

                    if (order == null)
                    {
                        return response;
                    }

                    if (order.Status != input.OrderStatus)
                    {
                        // Only Cancel and Finish carry preconditions; any other target status
                        // skips the switch and is written directly by the status update after it.
                        switch (input.OrderStatus)
                        {
                            case OrderStatus.Cancel:
                                // Cancel is accepted only from Pay; from any other status the
                                // method returns without changes. CloseOrderAsync then applies its
                                // own check on the numeric status value 1.
                                if (order.Status == OrderStatus.Pay)
                                {
                                    // The order is closed first; a close that failed before cancelling it stops here,
                                    // and the mall's trade is cancelled only after a close.
                                    var result = await CloseOrderAsync(order.Id);
                                    if (result.IsNullOrEmpty() && order.Status != OrderStatus.Cancel)
                                    {
                                        return response;
                                    }
                                    //关闭分佣订单
                                    var shopLinkedMallProcureGoods = (await _linkedMallProcureGoodsRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == order.TotalOrderId).FirstOrDefault();
                                    // Only the first procurement row of the total order is used,
                                    // so at most one distribution trade is cancelled per call.
                                    if (shopLinkedMallProcureGoods != null)
                                    {
                                        var cancelDistributionTrade = new AlibabaCloud.SDK.Linkedmall20220531.Models.CancelDistributionTradeRequest()
                                        {
                                            TenantId = DistributorId,
                                            DistributorId = DistributorId,
                                            DistributionTradeId = shopLinkedMallProcureGoods.DistributionTradeId
                                        };
                                        // If this remote call throws, the catch below logs it,
                                        // rolls back the current unit of work and returns a
                                        // response without Result set.
                                        await QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Create(_logger).CancelDistributionTrade(cancelDistributionTrade);
                                    }
                                }
                                else
                                {
                                    return response;
                                }
                                break;
                            // Finish is accepted only from Ship and needs, in order: no open
                            // after-sales in the total order, no LinkedMall main order for this
                            // order, and at least one valid logistics entry; any failed check
                            // returns before logistics rows are inserted or statuses change.
                            case OrderStatus.Finish:
                                //未付款订单不能直接点击完成
                                if (order.Status == OrderStatus.Ship)
                                {
                                    // An after-sales record counts as open when its status is
                                    // anything other than Normal, RefundFailed, RefundSuccessed or
                                    // Closed; the lookup spans the whole total order, so an open
                                    // case on a sibling order also blocks this one.
                                    var afterSalesOrder = await _afterSalesOrdersRepository.GetListAsync(x => x.TotalOrderId == order.TotalOrderId
                                    && x.AfterSaleStatus != AfterSaleStatus.Normal && x.AfterSaleStatus != AfterSaleStatus.RefundFailed
                                    && x.AfterSaleStatus != AfterSaleStatus.RefundSuccessed && x.AfterSaleStatus != AfterSaleStatus.Closed);
                                    if (afterSalesOrder.Any())
                                    {
                                        return response;
                                    }

                                    var shopLinkedMallMainOrder = (await _linkedMallMainOrderRepository.GetQueryableAsync()).
                                               Where(x => x.OrderId == order.Id);
                                    if (shopLinkedMallMainOrder.Any())
                                    {
                                        return response;
                                    }

                                    // A null or empty logistics list returns without finishing the
                                    // order.
                                    if (input.OrderLogistics != null && input.OrderLogistics.Any())
                                    {
                                        // Logistics companies are fetched in one query by id. Each
                                        // entry needs a non-empty LogisticsId, a LogisticsNo and a
                                        // company that exists; the first entry that fails returns
                                        // the whole request and nothing from the batch is
                                        // inserted.
                                        var logisticsIds = input.OrderLogistics.Select(x => x.LogisticsId).ToList();
                                        var logisticsList = await _logisticsRepository.GetListAsync(x => logisticsIds.Contains(x.Id));
                                        var orderLogistics = new List<OrderLogistics>();
                                        foreach (var item in input.OrderLogistics)
                                        {
                                            if (item.LogisticsId == null || item.LogisticsId == Guid.Empty || String.IsNullOrEmpty(item.LogisticsNo))
                                            {
                                                return response;
                                            }
                                            var logisticsModel = logisticsList.FirstOrDefault(x => x.Id == item.LogisticsId);
                                            if (logisticsModel == null)
                                            {
                                                return response;
                                            }
                                            var Logistics = await _orderLogisticsManager.CreateAsync(order.SiteCode, order.Id, order.No,
                                                logisticsModel.Id, logisticsModel.Name, logisticsModel.Code, item.LogisticsNo, "");
                                            orderLogistics.Add(Logistics);
                                        }

                                        await _orderLogisticsRepository.InsertManyAsync(orderLogistics);
                                    }
                                    else
                                    {
                                        return response;
                                    }

                                    // Delivery status and time are set on this order before the
                                    // group check, and this order is left out of the sibling query
                                    // that follows.
                                    await _totalOrderManager.UpdateShopOrderDeliveryStatus(order, DeliveryStatus.DeliveryParent);

                                    await _totalOrderManager.UpdateShopOrderDeliveryTime(order, DateTime.Now);

                                    //订单组情况判断:此时的订单已经是用户领取的状态了
                                    if (order.TotalOrderId != Guid.Empty)
                                    {
                                        // The total order is finished only when every other order
                                        // of the group has a delivery status other than Normal;
                                        // with three siblings, two delivered and one still Normal,
                                        // the total order is left unchanged. With no siblings the
                                        // total order is finished at once.
                                        var orderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == order.TotalOrderId && x.Id != order.Id);
                                        if (orderList.Count > 0)
                                        {
                                            var deliveryOrderCount = orderList.Where(x => x.DeliveryStatus != DeliveryStatus.Normal).Count();
                                            if (orderList.Count == deliveryOrderCount)
                                            {
                                                var totalOrder = await _totalOrdersRepository.GetAsync(order.TotalOrderId);
                                                if (totalOrder != null)
                                                {
                                                    await _totalOrderManager.UpdateShopTotalOrderDeliveryStatus(totalOrder, DeliveryStatus.DeliveryParent);
                                                    await _totalOrderManager.UpdateShopTotalOrderDeliveryTime(totalOrder, DateTime.Now);
                                                    //更改最终订单的状态
                                                    await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, input.OrderStatus);
                                                    // The total order's FinishTime is set 14 days after
                                                    // the current time, not to the moment of the
                                                    // request.
                                                    await _totalOrderManager.UpdateShopTotalOrderFinishTime(totalOrder, DateTime.Now.AddDays(14));
                                                    await _totalOrdersRepository.UpdateAsync(totalOrder);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var totalOrder = await _totalOrdersRepository.GetAsync(order.TotalOrderId);
                                            if (totalOrder != null)
                                            {
                                                await _totalOrderManager.UpdateShopTotalOrderDeliveryStatus(totalOrder, DeliveryStatus.DeliveryParent);
                                                await _totalOrderManager.UpdateShopTotalOrderDeliveryTime(totalOrder, DateTime.Now);
                                                //更改最终订单的状态
                                                await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, input.OrderStatus);
                                                await _totalOrderManager.UpdateShopTotalOrderFinishTime(totalOrder, DateTime.Now.AddDays(14));
                                                await _totalOrdersRepository.UpdateAsync(totalOrder);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    return response;
                                }
                                break;
                        }
                        // The order's own status is written here for every target status that
                        // passed its checks, after any total-order work above.
                        await _totalOrderManager.UpdateShopOrderStatus(order, input.OrderStatus);
                        await _ordersRepository.UpdateAsync(order);

                        // Goods statuses follow only for Normal-category orders; goods of other
                        // categories keep their status.
                        if (order.Category == OrderCategory.Normal)
                        {
                            var orderGoods = await _orderGoodsRepository.GetListAsync(x => x.OrderId == orderId);
                            if (orderGoods.Count > 0)
                            {
                                foreach (var item in orderGoods)
                                {
                                    await _totalOrderManager.UpdateShopOrderGoodsOrderStatus(item, input.OrderStatus);
                                }
                                await _orderGoodsRepository.UpdateManyAsync(orderGoods);
                            }
                        }
                    }

                    response = new OrderCreateUpdateResponseDto() { Result = true };
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "修改订单状态异常！");
                // Any exception is logged and the current unit of work rolled back, so writes made
                // earlier in the call, such as inserted logistics rows, are discarded; the
                // response keeps Result unset.
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }

            return response;
        }

        /// <summary>
        /// 修改订单备注
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<OrderCreateUpdateResponseDto> UpdateOrderRemarkAsync(Guid orderId, UpdateOrderRemarkRequestDto input)
        {
            // Writes the remark even on a soft-deleted order and returns Result true; a missing
            // order or an exception leaves Result unset. Unlike the status and price methods, the
            // catch here only logs and does not roll back the unit of work.
            var response = new OrderCreateUpdateResponseDto();
            var responseData = new OrderCreateUpdateResponseDto();

            try
            {
                using (_dataFilter.Disable<ISoftDelete>())
                {
                    var order = await _ordersRepository.FindAsync(x => x.Id == orderId);

                    if (order == null)
                    {
                        return response;
                    }
                    await _totalOrderManager.UpdateShopOrderRemark(order, input.Remark);
                    await _ordersRepository.UpdateAsync(order);

                    responseData.Result = true;
                    response = responseData;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "备注订单异常！");
            }

            return response;
        }

        /// <summary>
        /// 调整订单价格
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<OrderCreateUpdateResponseDto> UpdateOrderPriceAsync(Guid orderId, UpdateOrderPriceRequestDto input)
        {
            // Sets a new paid total on a Pay order, recomputes the total order sums, spreads the
            // amount over the order's goods and records an adjustment log entry; a missing order
            // or any other status returns without Result set.
            var response = new OrderCreateUpdateResponseDto();
            var responseData = new OrderCreateUpdateResponseDto();

            try
            {
                using (_dataFilter.Disable<ISoftDelete>())
                {
                    var order = await _ordersRepository.FindAsync(x => x.Id == orderId);

                    if (order == null)
                    {
                        return response;
                    }

                    // Only orders in Pay can be repriced.
                    if (order.Status != OrderStatus.Pay)
                    {
                        return response;
                    }

                    await _totalOrderManager.UpdateShopOrderTotalPayMoney(order, input.TotalPayMoney);
                    // The same new amount is written both as TotalPayMoney and as AdjustMoney.
                    await _totalOrderManager.UpdateShopOrderAdjustMoney(order, input.TotalPayMoney);
                    await _ordersRepository.UpdateAsync(order);

                    if (order.TotalOrderId != Guid.Empty)
                    {
                        // The sibling list includes this order, and the total order's pay and
                        // adjust money both become the sum of TotalPayMoney over all of them;
                        // siblings at 30 and 20 after this order changes to 20 give 50.
                        var OrderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == order.TotalOrderId);
                        if (OrderList.Any())
                        {
                            var totalOrder = (await _totalOrdersRepository.GetListAsync(x => x.Id == order.TotalOrderId)).
                                FirstOrDefault();
                            if (totalOrder != null)
                            {
                                var totalPayMoney = OrderList.Sum(x => x.TotalPayMoney);
                                await _totalOrderManager.UpdateShopTotalOrderTotalPayMoney(totalOrder, totalPayMoney);
                                //作为订单实付已做了修改
                                await _totalOrderManager.UpdateShopTotalOrderAdjustMoney(totalOrder, totalPayMoney);
                                await _totalOrdersRepository.UpdateAsync(totalOrder);
                            }
                        }
                    }

                    //实际支付订单商品价格重新分发,80元的订单商品原来的价格改成了40元，**营销价为20元**，那么分配金额为40/80*40=20元，应用支付20/（80-20）*20=6.67元
                    var shopOrderGoods = await _orderGoodsRepository.GetListAsync(x => x.OrderId == orderId);
                    // Each goods row but the last gets round(its AdjustBeforeMoney /
                    // order.AdjustBeforeMoney * new total, 2); the last row gets the remainder, so
                    // the parts add up to the new total exactly. Example: pre-adjust 100 split 60
                    // and 40, new total 50, gives 30 and then 50 - 30 = 20. Three rows of 1 each
                    // with a new total of 10 give 3.33, 3.33 and 3.34.
                    if (shopOrderGoods.Any())
                    {
                        decimal totalMoney = 0;
                        for (int i = 0; i < shopOrderGoods.Count(); i++)
                        {
                            // order.AdjustBeforeMoney and each row's AdjustBeforeMoney act as
                            // divisors; a zero value throws DivideByZeroException, which the catch
                            // logs before rolling back.
                            if (i < shopOrderGoods.Count() - 1)
                            {
                                //订单实付调整金额
                                var adjustMoney = Math.Round(shopOrderGoods[i].AdjustBeforeMoney / order.AdjustBeforeMoney * input.TotalPayMoney, 2);
                                // The row's marketing share keeps its old ratio of
                                // MarketingBeforeAmount to AdjustBeforeMoney, and the rest is its
                                // normal amount: a row of 60 with 12 marketing, now priced 30,
                                // gets 12 / 60 * 30 = 6 marketing and 24 normal.
                                await _totalOrderManager.UpdateShopOrderGoodsActualPrice(shopOrderGoods[i], adjustMoney);
                                //优惠金额（用于资金分润）
                                var marketingAmount = Math.Round(shopOrderGoods[i].MarketingBeforeAmount / shopOrderGoods[i].AdjustBeforeMoney * adjustMoney, 2);
                                await _totalOrderManager.UpdateShopOrderGoodsMarketingAmount(shopOrderGoods[i], marketingAmount);
                                await _totalOrderManager.UpdateShopOrderGoodsNormalAmount(shopOrderGoods[i], adjustMoney - marketingAmount);
                                totalMoney += adjustMoney;
                            }
                            else
                            {
                                // Which row takes the rounding remainder follows the order of the
                                // repository list; an order with a single goods row gets the whole
                                // new total.
                                var adjustMoney = Math.Round(input.TotalPayMoney - totalMoney, 2);
                                await _totalOrderManager.UpdateShopOrderGoodsActualPrice(shopOrderGoods[i], adjustMoney);
                                //优惠金额（用于资金分润）
                                var marketingAmount = Math.Round(shopOrderGoods[i].MarketingBeforeAmount / shopOrderGoods[i].AdjustBeforeMoney * adjustMoney, 2);
                                await _totalOrderManager.UpdateShopOrderGoodsMarketingAmount(shopOrderGoods[i], marketingAmount);
                                await _totalOrderManager.UpdateShopOrderGoodsNormalAmount(shopOrderGoods[i], adjustMoney - marketingAmount);
                            }
                        }

                        await _orderGoodsRepository.UpdateManyAsync(shopOrderGoods);
                    }

                    //调整价格记录
                    var shopOrderAdjustPrice = await _orderAdjustPriceLogManager.CreateAsync(order.SiteCode, order.Id, order.No,
                        order.AdjustBeforeMoney, input.TotalPayMoney, CurrentUser.Id);
                    // The log entry created above records the order's AdjustBeforeMoney as the old
                    // value, the new total, and the current user's id.
                    await _orderAdjustPriceLogRepository.InsertAsync(shopOrderAdjustPrice);

                    responseData.Result = true;
                    response = responseData;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "调整订单价格异常！");
                // As in the status update, a caught exception rolls back the unit of work, so the
                // order, total order, goods and log changes are discarded together.
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }

            return response;
        }

        /// <summary>
        /// 修改订单收货地址
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task UpdateOrderAddressAsync(Guid orderId, UpdateOrderAddressRequestDto input)
        {
            // Unlike the other update methods this one throws DataNotExistsErrorException when the
            // order or its address is missing instead of returning a response; soft-deleted orders
            // are still found.
            using (_dataFilter.Disable<ISoftDelete>())
            {
                var order = await _ordersRepository.FindAsync(x => x.Id == orderId);
                if (order == null)
                {
                    throw new DataNotExistsErrorException(nameof(order));
                }

                // The address is found by order id, and every address field, including the
                // province, city and county names, is replaced from input.
                var orderAddress = await _orderAddressesRepository.FindAsync(x => x.OrderId == orderId);

                if (orderAddress == null)
                {
                    throw new DataNotExistsErrorException(nameof(orderAddress));
                }


                await _orderAddressManager.UpdateAsync(orderAddress, input.UserName, input.Address, input.Mobile,
                    input.ProvinceId, input.CityId, input.CountyId, input.ProvinceName, input.CityName, input.CountyName
                );
                await _orderAddressesRepository.UpdateAsync(orderAddress);
            }
        }

        /// <summary>
        /// 订单详情
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<OrdersDto> GetOrderAsync(Guid orderId)
        {
            // The header is read without the blank check used by the list methods; the order
            // lookup compares against it as given.
            var siteCode = _httpContextAccessor.HttpContext.Request.Headers["SiteCode"].FirstOrDefault();
            using (_dataFilter.Disable<ISoftDelete>())
            {
                // These defaults keep later code free of null checks when no order matches the id
                // and site: orderDto stays a new Orders and grouponModel stays a blank
                // OrderGroupon unless the order is a groupon join or parent.
                var totalOrderDto = new TotalOrders();
                var orderDto = new Orders();
                var grouponModel = new OrderGroupon();

                var queryableOrders = await _ordersRepository.GetQueryableAsync();
                var queryableOrder = await queryableOrders.Where(x => x.Id == orderId && x.SiteCode == siteCode).FirstOrDefaultAsync();
                //是否存在订单
                if (queryableOrder != null)
                {
                    orderDto = queryableOrder;
                    //是否为总订单
                    if (orderDto.TotalOrderId != Guid.Empty)
                    {
                        // totalOrderDto is replaced by the query result, which is null when no
                        // total order row exists.
                        var queryableTotalOrders = await _totalOrdersRepository.GetQueryableAsync();
                        var queryableTotalOrder = await queryableTotalOrders.Where(x => x.Id == orderDto.TotalOrderId).FirstOrDefaultAsync();
                        totalOrderDto = queryableTotalOrder;
                    }
                    //是否为拼团订单
                    if (orderDto.OrderType == OrderType.GrouponJoin
                        || orderDto.OrderType == OrderType.GrouponParent)
                    {
                        // Only the first groupon record of the order is kept.
                        var grouponModels = await _orderGrouponRepository.GetListAsync(x => x.OrderId == orderDto.Id);
                        grouponModel = grouponModels.FirstOrDefault();
                    }
                }

                // One row per goods item, joined to its order, user and address; payment, total
                // order and marketing are left joins, so goods without them still appear with
                // nulls. Payments are keyed by the total order id, so each matching payment row
                // repeats the goods rows. This query filters by orderId only, not by site.
                var queryableOrdersGoods = from goods in await _orderGoodsRepository.GetQueryableAsync()
                                           join order in await _ordersRepository.GetQueryableAsync() on goods.OrderId equals order.Id
                                           join user in await _usersRepository.GetQueryableAsync() on order.UserId equals user.Id
                                           join address in await _orderAddressesRepository.GetQueryableAsync() on order.Id equals address.OrderId
                                           join payment in await _orderPaymentsRepository.GetQueryableAsync() on order.TotalOrderId equals payment.OrderId into payments
                                           from payment in payments.DefaultIfEmpty()
                                           join totalOrder in await _totalOrdersRepository.GetQueryableAsync() on order.TotalOrderId equals totalOrder.Id into totalOrders
                                           from totalOrder in totalOrders.DefaultIfEmpty()
                                           join marketing in await _marketingRepository.GetQueryableAsync() on goods.MarketingId equals (Guid?)marketing.Id into market
                                           from marketing in market.DefaultIfEmpty()
                                           where order.Id == orderId
                                           select new
                                           {
                                               ordersGoods = goods,
                                               order = order,
                                               address = address,
                                               payment = payment,
                                               user = user,
                                               totalOrders = totalOrder,
                                               marketings = marketing,
                                           };

                // AsNoTracking means the masking of names and mobiles in the loop below changes
                // only these in-memory copies, not stored rows.
                var goodsOrserViewDto = await AsyncExecuter.ToListAsync(queryableOrdersGoods.AsNoTracking());

                var userName = "";

                // The payment is looked up by the order's TotalOrderId and only the first match is
                // used.
                var orderPayments = (await _orderPaymentsRepository.GetListAsync(x => x.OrderId == orderDto.TotalOrderId)).FirstOrDefault();

                //售后单信息
                var shopAfterSalesOrderList = await _afterSalesOrdersRepository.GetListAsync(x => x.OrderId == orderId, false);

                // With no goods rows the method falls through and returns an empty OrdersDto, even
                // when the order itself exists.
                if (goodsOrserViewDto.Any())
                {
                    // A stored Category of 0 is reported as Normal; every other field is copied
                    // from the loaded order.
                    var dto = new OrdersDto()
                    {
                        OrderId = orderDto.Id,
                        Category = orderDto.Category == 0 ? OrderCategory.Normal : orderDto.Category,
                        DeliveryType = orderDto.DeliveryType,
                        No = orderDto.No,
                        ParentId = orderDto.ParentId,
                        DeliveryAdsId = orderDto.DeliveryAdsId,
                        DeliveryMinute = orderDto.DeliveryMinute,
                        DeliveryRemark = orderDto.DeliveryRemark,
                        Points = orderDto.Points,
                        PointDeductionMoney = orderDto.PointDeductionMoney,
                        PayType = orderDto.PayType,
                        RefundMoney = orderDto.RefundMoney,
                        RefundPoints = orderDto.RefundPoints,
                        RefundCouponPrice = orderDto.RefundCouponPrice,
                        RefundFreight = orderDto.RefundFreight,
                        Freight = orderDto.Freight,
                        Status = orderDto.Status,
                        UpdateUser = orderDto.UpdateUser,
                        CouponPrice = orderDto.CouponPrice,
                        TotalMoney = orderDto.TotalMoney,
                        TotalPayMoney = orderDto.TotalPayMoney,
                        CouponIds = orderDto.CouponIds,
                        DeliveryUser = orderDto.DeliveryUser,
                        DeliveryCode = orderDto.DeliveryCode,
                        OrderGoodsSkuCount = orderDto.OrderGoodsSkuCount,
                        Remark = orderDto.Remark,
                        ExpireTime = orderDto.ExpireTime,
                        PayTime = orderDto.PayTime,
                        DeliveryStatus = orderDto.DeliveryStatus,
                        DeliveryTime = orderDto.DeliveryTime,
                        DeliveryExpressId = orderDto.DeliveryExpressId,
                        DeliveryExpressNo = orderDto.DeliveryExpressNo,
                        DeliveryExpressCode = orderDto.DeliveryExpressCode,
                        ExtractTime = orderDto.ExtractTime,
                        ReorderTime = orderDto.ReorderTime
                    };

                    // Both deduction values hold the order's PointDeductionMoney and are written
                    // to the dto after the loop.
                    decimal skuTotalOriginalPrices = 0;
                    decimal pointDeductionMoney = orderDto.PointDeductionMoney;
                    decimal integralDeductionPrice = orderDto.PointDeductionMoney;

                    var shopOrderGoodsDtos = new List<ShopOrderGoodsDto>();

                    foreach (var item in goodsOrserViewDto)
                    {
                        // A SKU count of zero or less is treated as 1, both for the price total
                        // and on the mapped goods row; a goods row priced 25 with count 0 adds 25.
                        if (item.ordersGoods.OrderGoodsSkuCount <= 0)
                        {
                            item.ordersGoods.OrderGoodsSkuCount = 1;
                        }

                        //商品数量                               
                        skuTotalOriginalPrices += (item.ordersGoods.Price * (item.ordersGoods.OrderGoodsSkuCount));

                        var stockQuantity = 0;
                        // These order-level fields are reassigned from every row; since all rows
                        // share one order, the values end up being taken from the last row.
                        dto.UserCouponId = item.order.UserCouponId;
                        dto.ExtractPointCode = item.order.ExtractPointCode;
                        dto.ExtractPointType = item.order.ExtractPointType;
                        dto.ExtractStoreId = item.order.ExtractStoreId;

                        //支付人信息
                        dto.UserId = item.order.UserId;
                        dto.UserName = userName;
                        dto.Mobile = item.order.UserMobile;

                        if (item.ordersGoods.OrderGoodsSkuCount <= 0)
                        {
                            item.ordersGoods.OrderGoodsSkuCount = 1;
                        }

                        item.ordersGoods.StockQuantity = stockQuantity;//剩余库存
                        // Address name, address mobile and user mobile are masked with
                        // SensitiveInfoHelper.Phone before the address is mapped into the dto.
                        item.address.UserName = SensitiveInfoHelper.Phone(item.address.UserName);//订单地址
                        item.address.Mobile = SensitiveInfoHelper.Phone(item.address.Mobile);//订单地址                            
                        item.user.Mobile = SensitiveInfoHelper.Phone(item.user.Mobile);//订单绑定的手机号
                        dto.UserAddress = ObjectMapper.Map<OrderAddresses, OrderAddressesDto>(item.address);

                        // GrouponIsLeader is 1 when the groupon record marks this order's user as
                        // creator and 0 otherwise, including orders that are not groupon orders.
                        dto.GrouponIsLeader = Convert.ToInt32(grouponModel?.IsCreator ?? false);
                        dto.GrouponLinkUserNickName = item.user.UserProfile.RealName;
                        dto.GrouponLinkUserPicUrl = item.user.UserProfile.PictureUrl;

                        // For a leader, the SKU count is shown only once the total order is
                        // Finish; a missing total order counts as not finished and gives 0.
                        if (dto.GrouponIsLeader == 1)
                        {
                            dto.GrouponLinkUserOrderSkuNum = item.totalOrders?.Status == OrderStatus.Finish ? item.order.OrderGoodsSkuCount : 0;
                        }

                        //整体结果的计算 
                        var afterSalesStatuName = item.order.AfterSaleStatus.ToString();//售后状态                      
                        decimal adjustPrice = item.order.AdjustBeforeMoney - item.order.AdjustMoney;//订单调价与原价的差额、拼团折扣
                        decimal skuTotalFavorablePrices = item.order.CouponPrice + item.order.PointDeductionMoney + adjustPrice;//总的订单商品总优惠价= 优惠券 + 积分抵扣、拼团折扣= 订单实际价格差额
                        decimal skuTotalPrices = skuTotalOriginalPrices - skuTotalFavorablePrices;//当前订单商品原价总价 = 商品总价-折扣价、促销优惠
                        dto.UserAddressDeatil = item.order.UserAddressDetail;

                        // Worked example for the real pay amount: price 100 with 10 promotion, 5
                        // adjustment and 3 points deduction gives 82.
                        var shopOrderGoods = ObjectMapper.Map<OrderGoods, ShopOrderGoodsDto>(item.ordersGoods);
                        shopOrderGoods.RealPayMoney = shopOrderGoods.Price - shopOrderGoods.PromotionMoney -
                                                      shopOrderGoods.AdjustMoney - shopOrderGoods.PointsDeductionMoney;

                        // Only the first after-sales record matching this order and goods row is
                        // attached.
                        var shopAfterSales = shopAfterSalesOrderList.FirstOrDefault(a => a.OrderId == orderId
                        && a.ShopOrderGoodsId == item.ordersGoods.Id);
                        if (shopAfterSales != null)
                        {
                            shopOrderGoods.AfterSalesOrderInfo = ObjectMapper.Map<AfterSalesOrders, AfterSalesOrderInfo>(shopAfterSales);
                        }

                        shopOrderGoods.MarketingInfo = ObjectMapper.Map<QuaviNia.XTime.Shop.Marketing.Marketing, MarketingInfoDto>(item.marketings);
                        shopOrderGoodsDtos.Add(shopOrderGoods);

                    }
                    dto.ShopOrderGoodsDtos = shopOrderGoodsDtos;

                    //申请售后需要上传明细  
                    dto.IsShowPay = true;
                    dto.PointDeductionMoney = pointDeductionMoney;
                    dto.IntegralDeductionPrice = integralDeductionPrice;
                    dto.AdjustBeforeMoney = orderDto.AdjustBeforeMoney;

                    //分润金额数据存储
                    dto.UserBonus = orderDto.UserBonus;
                    dto.UserProfit = orderDto.UserProfit;
                    dto.TotalProfit = orderDto.TotalProfit;
                    dto.TotalBonus = orderDto.TotalBonus;
                    dto.MarketBonus = orderDto.MarketBonus;

                    //订单物流
                    var orderLogistics = (await _orderLogisticsRepository.GetListAsync(x => x.OrderId == orderId
                    && x.Status != OrderLogisticsStatus.Cancel, false)).ToList();
                    // Cancelled logistics rows are left out, the same rule the list view uses for
                    // HasLogistics.
                    dto.OrderLogisticsDtos = ObjectMapper.Map<List<OrderLogistics>, List<OrderLogisticsDto>>(orderLogistics);

                    dto.ExpireTimeDeadline = orderDto.ExpireTime;
                    //订单状态描述                     
                    if (orderPayments != null) { dto.PayStatusFirm = orderPayments.Status.ToString(); };
                    dto.OrderStatusFirm = orderDto.Status.ToString();
                    // The payment id, prepay id and code URL are copied from the first payment row
                    // only when it passes the status check below; PayStatusFirm is set from any
                    // payment row found.
                    if (orderPayments != null)
                    {
                        int oldFormat = 1;
                        if (!oldFormat.Equals(orderPayments.Status))
                        {
                            dto.PayId = orderPayments.Id;
                            dto.WxPrepayId = orderPayments.PrepayId;
                            dto.WxCodeUrl = orderPayments.CodeUrl;//原样返回。
                        }
                    }
                    return dto;
                }
            }

            // Reached when the goods query returned no rows for the order id.
            return new OrdersDto();
        }

        /// <summary>
        /// 关闭订单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<string> CloseOrderAsync(Guid id)
        {
            // Returns "ok" only after the order, and its total order if it has one, are set to
            // Cancel. An empty string means no order, an order status value other than 1, a total
            // order whose status value is not 1, or a caught exception; in the total-order case
            // the order itself has already been set to Cancel.
            var response = string.Empty;
            var siteCode = _httpContextAccessor.HttpContext.Request.Headers["SiteCode"].FirstOrDefault();
            try
            {
                // The using declaration keeps soft-deleted rows visible until the method returns.
                using var disposable = _dataFilter.Disable<ISoftDelete>();
                var order = await _ordersRepository.FindAsync(x => x.Id == id);
                if (order == null)
                {
                    return response;
                }

                // Only an order whose status value is 1 can be closed; any other value returns an
                // empty string with nothing changed.
                if ((int)order.Status != 1)
                {
                    return response;
                }

                var orderGoods = await _orderGoodsRepository.GetListAsync(x => x.OrderId == id);

                //处理拼团商品
                if (orderGoods.Any())
                {
                    foreach (var item in orderGoods)
                    {
                        // Goods without a marketing id, or with Guid.Empty, need no restock. A
                        // marketing id with no matching marketing in this site throws, which the
                        // catch turns into a rollback and an empty result; marketing of any type
                        // other than Groupon is skipped.
                        if (item.MarketingId != null && item.MarketingId != Guid.Empty)
                        {
                            var marketingActivitys = await _marketingRepository.FindAsync(x => x.Id == item.MarketingId
                            && x.SiteCode == siteCode);
                            if (marketingActivitys == null)
                            {
                                throw new DataNotExistsErrorException("未查询到拼团活动信息！");
                            }
                            if (marketingActivitys.Type != MarketingType.Groupon)
                            {
                                continue;
                            }

                            // Activity goods are looked up by GoodsId and then narrowed to this
                            // marketing in memory; the first match gets OrderGoodsSkuCount added
                            // back as stock. The SKU is not part of this match, unlike in
                            // MarketingGoodsStockAdjustmentAsync.
                            var activityGoods = await _marketingGoodsRepository.GetListAsync(x => x.GoodsId == item.GoodsId);
                            var item1 = item;
                            var grouponRuleGoods = activityGoods.Where(x =>
                                x.MarketingId == item1.MarketingId).FirstOrDefault();
                            if (grouponRuleGoods != null)
                            {
                                await _marketingGoodsManager.UpdateStockAsync(grouponRuleGoods,
                                    item.OrderGoodsSkuCount, GoodsStockAdjustmentType.Restock);
                                await _marketingGoodsRepository.UpdateAsync(grouponRuleGoods);
                            }

                            // The restock status is set on the in-memory goods row and saved with
                            // all goods by UpdateManyAsync after the loop.
                            await _orderGoodsManager.UpdateRestockStatusAsync(item, MarketingFailRestockStatus.Restock);
                            var marketingOrder = await _orderGrouponRepository.FindAsync(x => x.Status == GrouponStatus.Ongoing
                            && x.OrderId == id);
                            if (marketingOrder != null)
                            {
                                await _orderGrouponRepository.UpdateAsync(marketingOrder);
                            }
                            //营销活动为拼团，关闭拼团
                            OrderGroupon orderGroupon = await _orderGrouponRepository.FindAsync(x => x.OrderId == id);
                            // Any groupon record of the order, whatever its status, is set to
                            // Cancel with EndTime set to now.
                            if (orderGroupon != null)
                            {
                                orderGroupon.Status = GrouponStatus.Cancel;
                                orderGroupon.EndTime = DateTime.Now;
                                await _orderGrouponRepository.UpdateAsync(orderGroupon);
                            }
                        }
                    }
                }

                // Order status and all goods rows are saved only after the loop, so an exception
                // inside it rolls back before the order is cancelled.
                await _totalOrderManager.UpdateShopOrderStatus(order, OrderStatus.Cancel);
                await _ordersRepository.UpdateAsync(order);
                await _orderGoodsRepository.UpdateManyAsync(orderGoods);

                if (order.TotalOrderId != Guid.Empty)
                {
                    var totalOrder = await _totalOrdersRepository.GetAsync(order.TotalOrderId);
                    // GetAsync throws when the total order is missing, which the catch handles. A
                    // total order whose status value is not 1 returns an empty string without
                    // raising an exception, so the order's Cancel status set above is not rolled
                    // back here.
                    if ((int)totalOrder.Status != 1)
                    {
                        return response;
                    }

                    await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, OrderStatus.Cancel);
                    await _totalOrdersRepository.UpdateAsync(totalOrder);
                }

                response = "ok";

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "订单关闭异常！");
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }

            return response;
        }

        /// <summary>
        /// 活动商品库存调整
        /// </summary>
        /// <param name="goodSkuInfo"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        private async Task<string> MarketingGoodsStockAdjustmentAsync(MarketingGoodsStockAdjustmentDto goodSkuInfo,
            GoodsStockAdjustmentType Type)
        {
            // Changes the stock of the activity goods row that matches marketing, goods and SKU by
            // SkuCount in the given direction; returns "ok" after saving and logging, or an empty
            // string when no row matches or an exception is caught. The catch only logs and does
            // not roll back.
            string response = string.Empty;

            try
            {
                var goodsInfo = (await _marketingGoodsRepository.GetListAsync(x => x.MarketingId == goodSkuInfo.MarketingId
                && x.GoodsId == goodSkuInfo.GoodsId && x.SkuId == goodSkuInfo.SkuId)).FirstOrDefault();

                if (goodsInfo == null)
                {
                    return response;
                }

                await _marketingGoodsManager.UpdateStockAsync(goodsInfo, goodSkuInfo.SkuCount, Type);
                await _marketingGoodsRepository.UpdateAsync(goodsInfo);

                _logger.LogInformation($"-----Admin：MarketingGoodsStockAdjustmentAsync，活动商品库存调整完成，GoodSkuInfo：{JsonConvert.SerializeObject(goodSkuInfo)}，Type：{Type}！");
                response = "ok";
            }
            catch (Exception e)
            {
                _logger.LogError(e, "活动商品库存调整异常！");
            }

            return response;
        }

        /// <summary>
        /// 用户订单函数
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<PagedResultDto<UserOrdersPageResponseDto>> GetUserOrdersPageFunctionAsync(UserOrdersPageRequestDto input)
        {
            // Lists one user's orders in the header site, newest first, leaving out orders whose
            // status value is 1, and attaches each order's goods with a computed real pay amount.
            var response = new PagedResultDto<UserOrdersPageResponseDto>();

            // As in the admin list, the header value overrides input.SiteCode and a missing or
            // blank header throws ArgumentException.
            var siteCode = _httpContextAccessor.HttpContext.Request.Headers["SiteCode"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(siteCode))
            {
                input.SiteCode = siteCode;
            }
            else
            {
                throw new ArgumentException("站点标识SiteCode不能为空！");
            }

            var basicInput = new PagedAndSortedResultRequestDto()
            {
                SkipCount = input.SkipCount,
                MaxResultCount = input.MaxResultCount
            };

            // Category follows the admin list rule: Normal always, input.Category when given, and
            // ChildOrder for AgencyOrderManagement. Inner joins drop orders without an address or
            // user row; there is no time, keyword or delivery filter here.
            var queryable = from orders in await _ordersRepository.GetQueryableAsync()
                            join orderAddresses in await _orderAddressesRepository.GetQueryableAsync() on orders.Id equals orderAddresses.OrderId
                            join users in await _usersRepository.GetQueryableAsync() on orders.UserId equals users.Id
                            where (orders.Category == OrderCategory.Normal
                            || (input.Category != null && orders.Category == input.Category)
                            || (input.Category != null && input.Category == OrderCategory.AgencyOrderManagement
                            && orders.Category == OrderCategory.ChildOrder)) //订单分类：普通订单和分销商订单管理
                            && (int)orders.Status != 1//未付款
                            && orders.UserId == input.UserId //查询属于自己的订单
                            && orders.SiteCode == input.SiteCode
                            select new UserOrdersPageResponseDto()
                            {
                                OrderId = orders.Id,
                                No = orders.No,
                                UserId = orders.UserId,
                                AdjustMoney = orders.AdjustMoney,
                                CreationTime = orders.CreationTime,
                                Status = orders.Status,
                                UserNickName = users.UserProfile.RealName,
                                UserName = orderAddresses.UserName,
                                PayType = orders.PayType,
                                CouponPrice = orders.CouponPrice,
                                DeliveryType = orders.DeliveryType,
                                Freight = orders.Freight,
                                OrderGoodsSkuCount = orders.OrderGoodsSkuCount,
                                TotalMoney = orders.TotalMoney,
                                TotalPayMoney = orders.TotalPayMoney,
                                IntegralDeductionPrice = orders.PointDeductionMoney,
                                Integral = orders.Points,
                                Remark = orders.Remark
                            };

            //数量
            var count = await AsyncExecuter.CountAsync(queryable);
            // Count and page use the same query; Skip and Take apply only to the page, so
            // TotalCount is the full number of the user's matching orders.
            var orderList = await AsyncExecuter.ToListAsync(queryable.OrderByDescending(x => x.CreationTime).
                Skip(input.SkipCount).Take(input.MaxResultCount));

            //获取所有订单商品（不包含售后的订单商品）
            var goodsList = await _orderGoodsRepository.GetListAsync(s => s.SiteCode == siteCode);

            //数据处理
            orderList?.ForEach(x =>
            {
                // goodsList holds every goods row of the site, not only those of this page's
                // orders, and is matched to each order by OrderId in memory; the goods query has
                // no other filter.
                var goods = goodsList.Where(s => s.OrderId == x.OrderId).ToList();
                x.ShopOrderGoodsDtos = ObjectMapper.Map<List<OrderGoods>, List<ShopOrderGoodsDto>>(goods);
                // Same real pay formula as the detail view: an item priced 50 with 5 promotion, no
                // adjustment and 2 points deduction gives 43.
                x.ShopOrderGoodsDtos.ForEach(s => s.RealPayMoney = s.Price - s.PromotionMoney - s.AdjustMoney - s.PointsDeductionMoney);
            });

            response.Items = orderList;
            response.TotalCount = count;
            return response;
        }
    }
}
