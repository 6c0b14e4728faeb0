/*
 * Serves the admin side of after-sales orders: paged lists and detail views that join after-sales
 * rows with their goods, negotiation records, return addresses, supplier addresses and logistics,
 * plus status changes that may start a refund. A status change runs AfterSalesOrdersManager and
 * AfterSalesOrderRecordsManager first. It may then call one of two private refund helpers. After
 * that it saves the records, the after-sales order and the order goods in that order. On
 * FinishRefund it pushes the order goods id to a Redis stream and rolls back distribution
 * commission. The helpers return "ok" on success and an empty string otherwise. Every public
 * method catches all exceptions, logs them and returns its default response.
 */
using AlibabaCloud.SDK.Linkedmall20220531;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RedLockNet;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using Volo.Abp.MultiTenancy;
using QuaviNia.BaoFu.Payment;
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Common.Helper.IdHelp;
using QuaviNia.XTime.Shop.Distribution;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.Order.Dto.Admin;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Supplier;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// The class-level [Authorize] applies to every public method here, including the refund
    /// callback, so each one needs an authenticated caller.
    /// </summary>
    [Authorize]
    public class ShopAfterSalesOrdersAdminAppService : ApplicationService, IShopAfterSalesOrdersAdminAppService
    {
        /// <summary>
        /// All fields are constructor-injected dependencies that are set once and never reassigned.
        /// Each Manager call that builds or changes an entity is followed later by an explicit
        /// repository insert or update.
        /// </summary>
        private readonly ISitesRepository _sitesRepository;
        private readonly IOrderAddressesRepository _orderAddressesRepository;
        private readonly IGoodsRepository _goodsRepository;
        private readonly ILogger<ShopAfterSalesOrdersAdminAppService> _logger;
        private readonly ISupplierRepository _supplierRepository;
        private readonly IChannelsRepository _channelRepository;
        private readonly IAfterSalesOrdersRepository _afterSalesOrdersRepository;
        private readonly IAfterSalesOrderGoodsRepository _afterSalesOrderGoodsRepository;
        private readonly IAfterSalesOrderRecordsRepository _afterSalesOrderRecordsRepository;
        private readonly IRegionsRepository _regionsRepository;
        private readonly IShopOrderLogisticAdminAppService _shopOrderLogisticAdminAppService;
        private readonly AfterSalesOrderRecordsManager _afterSalesOrderRecordsManager;
        private readonly IShopOrdersAdminAppService _shopOrdersAdminAppService;
        private readonly IAfterSalesOrderRefundRepository _afterSalesOrderRefundRepository;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly AfterSalesOrdersManager _afterSalesOrdersManager;
        private readonly TotalOrderManager _totalOrderManager;
        /// <summary>
        /// Used only to append entries to the "ShopOrderGoodsStreamKey" Redis stream after an
        /// after-sales order reaches FinishRefund.
        /// </summary>
        private readonly IRedisDistributedExtension _distributedCacheExtension;
        private readonly IShopDistributionAdminAppService _shopDistributionAdminAppService;
        private readonly ILinkedMallSubOrderRepository _linkedMallSubOrderRepository;
        /// <summary>
        /// Links after-sales orders to LinkedMall sub-order after-sales rows. The status change
        /// methods use it to refuse OperatorType.LinkedMall changes on orders that already have
        /// such a link.
        /// </summary>
        private readonly ILinkedMallSubOrderAfterSaleRepository _linkedMallSubOrderAfterSaleRepository;
        private readonly IApplicationsRepository _applicationsRepository;
        private readonly ITotalOrdersRepository _totalOrdersRepository;
        private readonly AfterSalesOrderRefundManager _afterSalesOrderRefundManager;
        private readonly IOrderPaymentsRepository _orderPaymentsRepository;
        /// <summary>
        /// Gives the refund callback access to the raw request body.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IOrdersRepository _ordersRepository;
        private readonly AfterSalesOrderGoodsManager _afterSalesOrderGoodsManager;
        private readonly IOrderGrouponRepository _orderGrouponRepository;
        private readonly IUserCouponsRepository _userCouponsRepository;
        private readonly UserCouponsManager _userCouponsManager;
        private readonly IApplicationClientsRepository _applicationClientsRepository;
        /// <summary>
        /// Holds split-refund applications. A Pending one must exist before a split refund can be
        /// confirmed, and the code here moves it to Canceled, Failed, Successful or Processing.
        /// </summary>
        private readonly IOrderPaySplitRefundApplyRepository _orderPaySplitRefundApplyRepository;
        private readonly OrderPaySplitRefundApplyManager _orderPaySplitRefundApplyManager;

        /// <summary>
        /// Only stores each injected dependency. No work or validation happens in the constructor.
        /// </summary>
        public ShopAfterSalesOrdersAdminAppService(ISitesRepository sitesRepository, IOrderAddressesRepository orderAddressesRepository, IGoodsRepository goodsRepository, ILogger<ShopAfterSalesOrdersAdminAppService> logger, ISupplierRepository supplierRepository, IChannelsRepository channelRepository, IAfterSalesOrdersRepository afterSalesOrdersRepository, IAfterSalesOrderGoodsRepository afterSalesOrderGoodsRepository, IAfterSalesOrderRecordsRepository afterSalesOrderRecordsRepository, IRegionsRepository regionsRepository, IShopOrderLogisticAdminAppService shopOrderLogisticAdminAppService, AfterSalesOrderRecordsManager afterSalesOrderRecordsManager, IShopOrdersAdminAppService shopOrdersAdminAppService, IAfterSalesOrderRefundRepository afterSalesOrderRefundRepository, IOrderGoodsRepository orderGoodsRepository, AfterSalesOrdersManager afterSalesOrdersManager, TotalOrderManager totalOrderManager, IRedisDistributedExtension distributedCacheExtension, IShopDistributionAdminAppService shopDistributionAdminAppService, ILinkedMallSubOrderRepository linkedMallSubOrderRepository, ILinkedMallSubOrderAfterSaleRepository linkedMallSubOrderAfterSaleRepository, ITotalOrdersRepository totalOrdersRepository, AfterSalesOrderRefundManager afterSalesOrderRefundManager, IOrderPaymentsRepository orderPaymentsRepository, IHttpContextAccessor httpContextAccessor, IOrdersRepository ordersRepository, AfterSalesOrderGoodsManager afterSalesOrderGoodsManager, IOrderGrouponRepository orderGrouponRepository, IUserCouponsRepository userCouponsRepository, UserCouponsManager userCouponsManager, IApplicationsRepository applicationsRepository, IApplicationClientsRepository applicationClientsRepository, IOrderPaySplitRefundApplyRepository orderPaySplitRefundApplyRepository, OrderPaySplitRefundApplyManager orderPaySplitRefundApplyManager)
        {
            _sitesRepository = sitesRepository;
            _orderAddressesRepository = orderAddressesRepository;
            _goodsRepository = goodsRepository;
            _logger = logger;
            _supplierRepository = supplierRepository;
            _channelRepository = channelRepository;
            _afterSalesOrdersRepository = afterSalesOrdersRepository;
            _afterSalesOrderGoodsRepository = afterSalesOrderGoodsRepository;
            _afterSalesOrderRecordsRepository = afterSalesOrderRecordsRepository;
            _regionsRepository = regionsRepository;
            _shopOrderLogisticAdminAppService = shopOrderLogisticAdminAppService;
            _afterSalesOrderRecordsManager = afterSalesOrderRecordsManager;
            _shopOrdersAdminAppService = shopOrdersAdminAppService;
            _afterSalesOrderRefundRepository = afterSalesOrderRefundRepository;
            _orderGoodsRepository = orderGoodsRepository;
            _afterSalesOrdersManager = afterSalesOrdersManager;
            _totalOrderManager = totalOrderManager;
            _distributedCacheExtension = distributedCacheExtension;
            _shopDistributionAdminAppService = shopDistributionAdminAppService;
            _linkedMallSubOrderRepository = linkedMallSubOrderRepository;
            _linkedMallSubOrderAfterSaleRepository = linkedMallSubOrderAfterSaleRepository;
            _totalOrdersRepository = totalOrdersRepository;
            _afterSalesOrderRefundManager = afterSalesOrderRefundManager;
            _orderPaymentsRepository = orderPaymentsRepository;
            _httpContextAccessor = httpContextAccessor;
            _ordersRepository = ordersRepository;
            _afterSalesOrderGoodsManager = afterSalesOrderGoodsManager;
            _orderGrouponRepository = orderGrouponRepository;
            _userCouponsRepository = userCouponsRepository;
            _userCouponsManager = userCouponsManager;
            _applicationsRepository = applicationsRepository;
            _applicationClientsRepository = applicationClientsRepository;
            _orderPaySplitRefundApplyRepository = orderPaySplitRefundApplyRepository;
            _orderPaySplitRefundApplyManager = orderPaySplitRefundApplyManager;
        }

        /// <summary>
        /// 管理员分页获取售后订单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<PagedResultDto<AfterSalesOrderPageResponseDto>> GetAfterSalesOrderPageAsync(AfterSalesOrderPageRequestDto input)
        {
            // Returned unchanged, with no items and a zero total, when the site or channel code
            // does not match and also from the catch block. Callers therefore see the same empty
            // page for "nothing found" and for an error, and only the log tells them apart.
            var response= new PagedResultDto<AfterSalesOrderPageResponseDto>();
            try
            {
                // The site and channel are looked up only to confirm that the codes exist. The
                // filtering below uses the codes themselves, not these entities.
                var shopSite = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                if (shopSite == null)
                {
                    return response;
                }

                var shopChannel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode);
                if (shopChannel == null)
                {
                    return response;
                }

                // Builds the ABP paging DTO that PageBy reads. For example, PageSize 20 with a
                // skip count of 40 from GetSkipCount returns rows 41 to 60 of the ordered query.
                var pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
                pagedAndSortedResultRequestDto.MaxResultCount = input.PageSize;
                pagedAndSortedResultRequestDto.SkipCount = input.GetSkipCount();

                var shopAfterSalesOrdersQuery =await _afterSalesOrdersRepository.GetQueryableAsync();
                var shopAyterSalesOrderGoodsQuery =await _afterSalesOrderGoodsRepository.GetQueryableAsync();
                // Inner join from after-sales orders to their goods rows. An order with no goods
                // row is dropped, and an order with two goods rows gives two result rows, each
                // counted in TotalCount. The keyword matches substrings of the number, reason,
                // message, total number, goods name or title. The date range is applied, with
                // inclusive bounds, only when both StartTime and EndTime are set.
                var query = shopAfterSalesOrdersQuery.Join(shopAyterSalesOrderGoodsQuery,
                     afterSalesOrders => afterSalesOrders.Id, afterSalesOrderGood => afterSalesOrderGood.AfterSalesOrderId,
                     (afterSalesOrders, afterSalesOrderGood) => new
                     {
                         AfterSalesOrders = afterSalesOrders,
                         AfterSalesOrderGood = afterSalesOrderGood
                     })
                    .Where(x => x.AfterSalesOrders.ChannelCode == input.ChannelCode && x.AfterSalesOrders.SiteCode == input.SiteCode)
                    .WhereIf(!input.Keyword.IsNullOrWhiteSpace(), x => x.AfterSalesOrders.No.Contains(input.Keyword) || x.AfterSalesOrders.AfterSaleReason.Contains(input.Keyword) || x.AfterSalesOrders.Message.Contains(input.Keyword) || x.AfterSalesOrders.TotalNo.Contains(input.Keyword) || x.AfterSalesOrderGood.GoodsName.Contains(input.Keyword) || x.AfterSalesOrderGood.Title.Contains(input.Keyword))
                    .WhereIf(input.StartTime.HasValue && input.EndTime.HasValue, x => x.AfterSalesOrders.CreationTime >= input.StartTime && x.AfterSalesOrders.CreationTime <= input.EndTime)
                    .WhereIf(input.AfterSaleStatus.HasValue, x => (AfterSaleStatus)x.AfterSalesOrders.AfterSaleStatus == input.AfterSaleStatus)
                    .WhereIf(input.AfterSaleType.HasValue, x => (AfterSaleType)x.AfterSalesOrders.AfterSaleType == input.AfterSaleType);

                // Admin tab filter, applied on top of the status filter above. ALL, and any value
                // not listed, adds nothing. The WaitAudited tab also covers Rejected and
                // WaitSJAudited. Combining a tab with a different explicit status, such as
                // WaitSendGood with FinishRefund, gives an empty result.
                switch (input.AdminAfterSaleOrderStatus)
                {
                    case AdminAfterSaleOrderStatus.ALL:
                        break;
                    case AdminAfterSaleOrderStatus.WaitAudited:
                        query = query.Where(x => (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.WaitAudited || (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.Rejected || (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.WaitSJAudited);
                        break;
                    case AdminAfterSaleOrderStatus.WaitSendGood:
                        query = query.Where(x => (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.WaitSendGood);
                        break;
                    case AdminAfterSaleOrderStatus.WaitGetGood:
                        query = query.Where(x => (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.WaitGetGood);
                        break;
                    case AdminAfterSaleOrderStatus.FinishRefund:
                        query = query.Where(x => (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.FinishRefund);
                        break;
                    case AdminAfterSaleOrderStatus.RefundClose:
                        query = query.Where(x => (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.RefundClose);
                        break;
                    case AdminAfterSaleOrderStatus.SystemClose:
                        query = query.Where(x => (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.SystemClose);
                        break;
                    case AdminAfterSaleOrderStatus.WaitVerification:
                        query = query.Where(x => (int)x.AfterSalesOrders.AfterSaleStatus == (int)AfterSaleStatus.WaitVerification);
                        break;
                }

                // Counts the filtered rows before paging, so TotalCount covers every match rather
                // than just this page.
                var totalCount = query.Count();
                // Sorting newest first before PageBy keeps the page order stable. ToList runs the
                // query, so the ObjectMapper projection that follows runs in memory.
                var data = query.OrderByDescending(x => x.AfterSalesOrders.CreationTime).PageBy(pagedAndSortedResultRequestDto).ToList().Select(x =>
                {
                    var item = ObjectMapper.Map<AfterSalesOrders, AfterSalesOrderPageResponseDto>(x.AfterSalesOrders);
                    // CreateTime is copied from CreationTime by hand after mapping, so it always
                    // carries the entity's creation time.
                    item.CreateTime = x.AfterSalesOrders.CreationTime;
                    item.AfterSalesOrderGood = ObjectMapper.Map<AfterSalesOrderGoods, AfterSalesOrderGood>(x.AfterSalesOrderGood);
                    return item;
                }).ToList();

                // Lookups are batched for the whole page: one query each for records, after-sale
                // addresses and goods, then matched per item in memory rather than one query per
                // row.
                if (data.Any())
                {
                    var afterSalesOrderIds = data.Select(x => x.Id).ToList();
                    var shopAfterSalesOrderRecords=await _afterSalesOrderRecordsRepository.GetListAsync(x => afterSalesOrderIds.Contains(x.AfterSalesOrderId));
                    // After-sale return addresses are stored with OrderId set to the after-sales
                    // order id and SaleStatus set to IsAfterSale. That is why this filters on the
                    // page's after-sales ids rather than on shop order ids.
                    var orderAddresses = await _orderAddressesRepository.GetListAsync(x => afterSalesOrderIds.Contains(x.OrderId) && (int)x.SaleStatus == (int)OrderAddressSaleStatus.IsAfterSale);
                    var goodsIds = data.Select(x => x.AfterSalesOrderGood.GoodsId).ToList();
                    var goodsList = await _goodsRepository.GetListAsync(x => goodsIds.Contains(x.Id));
                    foreach (var item in data)
                    {
                        // Records are attached newest first. An item with no records keeps
                        // whatever AfterSalesOrderRecords value the mapper produced.
                        var records = shopAfterSalesOrderRecords.Where(x => x.AfterSalesOrderId == item.Id).OrderByDescending(x => x.CreateTime).ToList();
                        if (records.Any())
                        {
                            item.AfterSalesOrderRecords = ObjectMapper.Map<List<AfterSalesOrderRecords>, List<Dto.Admin.AfterSalesOrderRecords>>(records);
                        }
                        // Only RefundCertificate after-sales orders get a user return address in
                        // the list. At most one address is used per item.
                        if (item.AfterSaleType == AfterSaleType.RefundCertificate)
                        {
                            var address = orderAddresses.FirstOrDefault(x => x.OrderId == item.Id);
                            if (address != null)
                            {
                                item.UserAfterSaleOrderAddress = ObjectMapper.Map<OrderAddresses, ShopOrderAddress>(address);
                            }
                        }
                        // An item is marked IsLMGoods when its goods row exists and has a
                        // non-empty LMItemId. Otherwise the flag keeps its mapped value.
                        var goods = goodsList.FirstOrDefault(x => x.Id == item.AfterSalesOrderGood.GoodsId && !string.IsNullOrEmpty(x.LMItemId));
                        if (goods != null)
                        {
                            item.IsLMGoods = true;
                        }
                    }
                }
                return new PagedResultDto<AfterSalesOrderPageResponseDto>()
                {
                    Items = data,
                    TotalCount = totalCount
                };
            }
            catch (Exception ex)
            {
                // Any failure here, whether in the database or in mapping, is logged and turned
                // into the empty page.
                _logger.LogError(ex, "分页获取售后订单列表异常！");
                return response;
            }
        }

        /// <summary>
        /// 获取售后订单详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<AfterSalesOrderResponseDto> GetAfterSalesOrdersAsync(Guid id)
        {
            // The detail DTO stays empty when the id is unknown or when an exception is thrown.
            var response = new AfterSalesOrderResponseDto();
            try
            {
                var shopAfterSalesOrders = await _afterSalesOrdersRepository.FindAsync(x => x.Id == id);
                if (shopAfterSalesOrders == null)
                {
                    return response;
                }

                var result = ObjectMapper.Map<AfterSalesOrders, AfterSalesOrderResponseDto>(shopAfterSalesOrders);
                result.CreateTime = shopAfterSalesOrders.CreationTime;
                var shopAyterSalesOrderGoodsQuery =await _afterSalesOrderGoodsRepository.GetQueryableAsync();
                // Only the first goods row for this after-sales order is used. With none, the
                // goods, IsLMGoods and the supplier address are all skipped.
                var afterSalesOrderGood = shopAyterSalesOrderGoodsQuery.FirstOrDefault(x => x.AfterSalesOrderId == id);
                if (afterSalesOrderGood != null)
                {
                    result.AfterSalesOrderGood = ObjectMapper.Map<AfterSalesOrderGoods, AfterSalesOrderGood>(afterSalesOrderGood);
                    var shopGoods = await _goodsRepository.FindAsync(x => x.Id == afterSalesOrderGood.GoodsId);
                    if (shopGoods != null && !string.IsNullOrEmpty(shopGoods.LMItemId))
                    {
                        result.IsLMGoods = true;
                    }
                    // Return-type orders (Retreatment and RefundCertificate) get the supplier
                    // address of the goods. Goods with an empty SupplierId, or whose supplier is
                    // missing, get none.
                    if (shopAfterSalesOrders.AfterSaleType == AfterSaleType.Retreatment || shopAfterSalesOrders.AfterSaleType == AfterSaleType.RefundCertificate)//退货
                    {
                        if (shopGoods != null && shopGoods.SupplierId != Guid.Empty)
                        {
                            var supplier = await _supplierRepository.FindAsync(x => x.Id == shopGoods.SupplierId);
                            if (supplier != null)
                            {
                                var supplierAddress = ObjectMapper.Map<Supplier.Supplier, SupplierResponseDto>(supplier);
                                // Mobile is filled from supplier.UserMobile after mapping,
                                // overriding whatever the mapper set.
                                supplierAddress.Mobile = supplier.UserMobile;
                                // The province, city and county ids are turned into names with
                                // three lookups in the regions table. An unknown id leaves that
                                // name null.
                                var regions = await _regionsRepository.GetQueryableAsync();
                                supplierAddress.ProvinceName = regions.FirstOrDefault(x => x.Id == supplierAddress.ProvinceId)?.Name;
                                supplierAddress.CityName = regions.FirstOrDefault(x => x.Id == supplierAddress.CityId)?.Name;
                                supplierAddress.CountyName = regions.FirstOrDefault(x => x.Id == supplierAddress.CountyId)?.Name;
                                result.SupplierAddress = supplierAddress;
                            }
                        }
                    }
                }
                // Records are loaded unsorted. They are sorted newest first only after logistics
                // have been attached.
                var shopAfterSalesOrderRecords=await _afterSalesOrderRecordsRepository.GetListAsync(x => x.AfterSalesOrderId == id);
                if (shopAfterSalesOrderRecords.Any())
                {
                    var afterSalesOrderRecordList = new List<Dto.Admin.AfterSalesOrderRecords>();
                    foreach (var item in shopAfterSalesOrderRecords)
                    {
                        var afterSalesOrderRecord = ObjectMapper.Map<AfterSalesOrderRecords, Dto.Admin.AfterSalesOrderRecords>(item);
                        // Logistics are attached only to records from the WaitSendGood or
                        // WaitVerification step that have a logistics number.
                        if ((item.AfterSaleStatus == AfterSaleStatus.WaitSendGood || item.AfterSaleStatus == AfterSaleStatus.WaitVerification) && !string.IsNullOrEmpty(item.LogisticsNo))
                        {
                            // While the after-sales order itself is still in one of those two
                            // states, tracking is fetched live. The request sends the number and
                            // the last four characters of the record's mobile, for example
                            // "13912345678" gives "5678", or an empty string when there is no
                            // mobile.
                            if (shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.WaitSendGood || shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.WaitVerification)
                            {
                                var mobile = item.Mobile.IsNullOrEmpty() ? "" : item.Mobile.Substring(item.Mobile.Length - 4, 4);
                                var logisticRequest = new GetLogisticRequestDto()
                                {
                                    Number = item.LogisticsNo,
                                    Mobile = mobile
                                };
                                // The raw tracking response goes through AnalysisLogistic on the
                                // same logistic service before it is stored on the record DTO.
                                afterSalesOrderRecord.Logistic = _shopOrderLogisticAdminAppService.AnalysisLogistic(await _shopOrderLogisticAdminAppService.GetShopOrderLogistic(logisticRequest));
                            }
                            else
                            {
                                // Once the order has moved past those states, the stored
                                // LogisticsInfo JSON is parsed instead of calling out. An empty
                                // snapshot, or one that deserializes to null, leaves Logistic
                                // unset.
                                if (!string.IsNullOrEmpty(item.LogisticsInfo))
                                {
                                    var logisticInfo = JsonConvert.DeserializeObject<GetLogisticResponseDto>(item.LogisticsInfo);
                                    if (logisticInfo != null)
                                    {
                                        afterSalesOrderRecord.Logistic = _shopOrderLogisticAdminAppService.AnalysisLogistic(logisticInfo);
                                    }
                                }
                            }
                        }
                        afterSalesOrderRecordList.Add(afterSalesOrderRecord);
                    }
                    result.AfterSalesOrderRecords = afterSalesOrderRecordList.OrderByDescending(x => x.CreateTime).ToList();
                }

                // Uses the same address rule as the list: the user's return address row is keyed
                // by the after-sales id, with SaleStatus IsAfterSale.
                if (shopAfterSalesOrders.AfterSaleType == AfterSaleType.RefundCertificate)
                {
                    var shopOrderAddressesQuery =await _orderAddressesRepository.GetQueryableAsync();
                    var afterSaleOrderAddress = shopOrderAddressesQuery.FirstOrDefault(x => x.OrderId == shopAfterSalesOrders.Id && (int)x.SaleStatus == (int)OrderAddressSaleStatus.IsAfterSale);
                    if (afterSaleOrderAddress != null)
                    {
                        result.UserAfterSaleOrderAddress = ObjectMapper.Map<OrderAddresses, ShopOrderAddress>(afterSaleOrderAddress);
                    }
                }

                var shopOrder = await _shopOrdersAdminAppService.GetOrderAsync(shopAfterSalesOrders.OrderId);

                var shopAfterSalesOrderRefundQuery =await _afterSalesOrderRefundRepository.GetQueryableAsync();
                // At most one refund row is attached, the first one found for this after-sales id.
                var afterSalesOrderRefund = shopAfterSalesOrderRefundQuery.FirstOrDefault(x => x.AfterSalesOrderId == id);
                if (afterSalesOrderRefund != null)
                {
                    result.AfterSalesOrderRefund = ObjectMapper.Map<AfterSalesOrderRefund, Dto.Admin.AfterSalesOrderRefund>(afterSalesOrderRefund);
                }
                // The response is replaced only after every step has succeeded. A failure midway
                // therefore returns the empty DTO, not a partly filled one.
                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取售后订单详情异常！");
            }
            return response;
        }

        /// <summary>
        /// 售后状态变更（管理员在售后订单列表操作）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<AfterSaleStatusChangeResponseDto> AfterSaleStatusChangeAsync(Guid id, AfterSaleStatusChangeRequestDto input)
        {
            // Result stays unset in four cases: the after-sales order is missing, its order goods
            // row is missing, a LinkedMall-operated change is refused, or an exception occurs.
            var response = new AfterSaleStatusChangeResponseDto();
            try
            {
                var shopAfterSalesOrders = await _afterSalesOrdersRepository.FindAsync(x => x.Id == id);
                if (shopAfterSalesOrders == null)
                {
                    return response;
                }
                // Requesting the current status again does nothing, writes nothing, and reports
                // success.
                if(shopAfterSalesOrders.AfterSaleStatus== input.AfterSaleStatus)
                {
                    response.Result = true;
                    return response;
                }

                var shopOrdersGoodsQuery =await _orderGoodsRepository.GetQueryableAsync();
                // The order goods row must match both the ShopOrderGoodsId and the OrderId of the
                // after-sales order. Any mismatch stops the change before anything is modified.
                var ordersGoods = shopOrdersGoodsQuery.FirstOrDefault(x => x.Id == shopAfterSalesOrders.ShopOrderGoodsId && x.OrderId == shopAfterSalesOrders.OrderId);
                if (ordersGoods == null)
                {
                    return response;
                }

                // A change marked OperatorType.LinkedMall is refused when this after-sales order
                // already has a LinkedMall sub-order after-sale link.
                if (input.OperatorType == OperatorType.LinkedMall)
                {
                    var shopLinkedMallSubscriptionAfterSaleQuery =await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync();
                    var shopLinkedMallSubscriptionAfterSale = shopLinkedMallSubscriptionAfterSaleQuery.FirstOrDefault(x => x.AfterSaleOrderId == shopAfterSalesOrders.Id);
                    if (shopLinkedMallSubscriptionAfterSale != null)
                    {
                        return response;
                    }
                }

                var shopLinkedMallSubOrderAfterSaleQuery =await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync();
                var shopLinkedMallSubOrderAfterSale = shopLinkedMallSubOrderAfterSaleQuery.FirstOrDefault(x => x.AfterSaleOrderId == shopAfterSalesOrders.Id);
                var shopAfterSalesOrderRecordsList = new List<AfterSalesOrderRecords>();
                // The record returned for the requested step goes into the list for the batch
                // insert below. NegotiationHistory adds detail to it using the after-sales goods
                // row. Nothing is written to a repository until the save calls further down.
                var shopAfterSalesOrderRecords = await _afterSalesOrdersManager.UpdateAfterSaleStatus(shopAfterSalesOrders, input.AfterSaleStatus, input.LogisticsId, input.LogisticsNo, string.Empty, input.Message, OperatorType.LinkedMall);
                var shopAfterSalesOrderGoodQuery =await _afterSalesOrderGoodsRepository.GetQueryableAsync();
                var afterSalesOrderGood=shopAfterSalesOrderGoodQuery.FirstOrDefault(x => x.AfterSalesOrderId == id);
                await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecords, afterSalesOrderGood, string.Empty, OperatorType.LinkedMall);
                shopAfterSalesOrderRecordsList.Add(shopAfterSalesOrderRecords);
                _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，售后订单状态变更，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，AfterSaleType：{shopAfterSalesOrders.AfterSaleType}，AfterSaleStatus：{shopAfterSalesOrders.AfterSaleStatus}！");
                var isRefund = false;
                // Whether a refund is due depends on the after-sales type. A Refund order refunds
                // on moving to PrepareRefund, and a Retreatment order on moving to WaitGetGood.
                // RefundCertificate never refunds here. For example, a Retreatment moved to
                // WaitSendGood does not refund.
                switch (shopAfterSalesOrders.AfterSaleType)
                {
                    case AfterSaleType.Refund:
                        if (input.AfterSaleStatus == AfterSaleStatus.PrepareRefund)
                        {
                            isRefund = true;
                        }
                        break;
                    case AfterSaleType.Retreatment:
                        if (input.AfterSaleStatus == AfterSaleStatus.WaitGetGood)
                        {
                            isRefund = true;
                        }
                        break;
                    case AfterSaleType.RefundCertificate:
                        break;
                }

                // The refund helper returns early when a refund row already exists for this
                // after-sales order, so repeating the step does not pass its checks twice.
                if (isRefund)
                {
                    _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，售后订单退款开始，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");
                    var refund = await OrderPayRefundFunctionAsync(shopAfterSalesOrders);
                }

                // Saves run in a fixed order: records, then the after-sales order, then the order
                // goods status taken from the after-sales status as it now stands. This must
                // follow the refund step so it sees the final status.
                await _afterSalesOrderRecordsRepository.InsertManyAsync(shopAfterSalesOrderRecordsList);
                await _afterSalesOrdersRepository.UpdateAsync(shopAfterSalesOrders);
                _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，保存售后订单信息！");
                // TotalOrderManager updates the order goods row from the after-sales status, and
                // UpdateAsync on the next line saves it.
                await _totalOrderManager.UpdateShopOrderGoodsAfterSaleStatus(ordersGoods, shopAfterSalesOrders.AfterSaleStatus);
                await _orderGoodsRepository.UpdateAsync(ordersGoods);
                _logger.LogInformation( $"-----Admin：AfterSaleStatusChangeAsync，修改订单商品售后状态，ShopOrderGoodsId：{ordersGoods.Id}，AfterSaleStatus：{shopAfterSalesOrders.AfterSaleStatus}！");
                // Only a finished refund publishes the order goods id to the Redis stream under
                // the field "ShopOrderGoodsId". For Refund and Retreatment types with a first
                // distribution user, it also rolls back commission. RefundCertificate orders
                // publish to the stream but never roll back commission.
                if (shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.FinishRefund)
                {
                    await _distributedCacheExtension.StreamAddManyAsync("ShopOrderGoodsStreamKey", new List<NameValueEntry> { new("ShopOrderGoodsId", shopAfterSalesOrders.ShopOrderGoodsId.ToString()) });
                    _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，售后订单写入Redis完成，ShopOrderGoodsId：{shopAfterSalesOrders.ShopOrderGoodsId}");
                    if (shopAfterSalesOrders.AfterSaleType == AfterSaleType.Refund ||
                        shopAfterSalesOrders.AfterSaleType == AfterSaleType.Retreatment)
                    {
                        if (ordersGoods.FirstDistributionUserId != null &&
                            ordersGoods.FirstDistributionUserId != Guid.Empty)
                        {
                            await _shopDistributionAdminAppService
                                .ShopDistributionCommissionRollBackAsync(ordersGoods.Id);
                            _logger.LogInformation(
                                $"-----Admin：AfterSaleStatusChangeAsync，售后订单佣金信息回滚（退款）完成，ShopOrderGoodsId：{ordersGoods.Id}");
                        }
                    }
                }

                response = new AfterSaleStatusChangeResponseDto()
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "售后订单状态变更异常！");
            }
            return response;
        }

        /// <summary>
        /// 订单退款函数
        /// </summary>
        /// <param name="afterSalesOrders"></param>
        /// <returns></returns>
        private async Task<string> OrderPayRefundFunctionAsync(AfterSalesOrders afterSalesOrders)
        {
            // An empty string means "not refunded", and "ok" is returned only after every check
            // passes. Callers test only whether the result is empty.
            var response = string.Empty;
            try
            {
                // Chain of checks, each returning empty on failure: the total order exists, a
                // payment row exists whose OrderId is the total order id, no refund row exists yet
                // for this after-sales order, and an application exists whose Code equals the
                // WechatRefund:ClientId setting.
                var shopTotalOrder = await _totalOrdersRepository.FindAsync(afterSalesOrders.TotalOrderId);
                if (shopTotalOrder == null)
                {
                    return response;
                }
                var shopOrderPayments = await _orderPaymentsRepository.FindAsync(x=>x.OrderId== shopTotalOrder.Id);
                if (shopOrderPayments == null)
                {
                    return response;
                }
                var shopAfterSalesOrderRefund = await _afterSalesOrderRefundRepository.FindAsync(x => x.AfterSalesOrderId == afterSalesOrders.Id);
                if (shopAfterSalesOrderRefund != null)
                {
                    _logger.LogInformation($"-----Admin：OrderPayRefundFunctionAsync，售后订单已退款，AfterSalesOrderId：{afterSalesOrders.Id}！");
                    return response;
                }
                var clientId = ConfigHelper.Configuration["WechatRefund:ClientId"];
                var application = await _applicationsRepository.FindAsync(x => x.Code == clientId);
                if (application == null)
                {
                    return response;
                }

                // A zero refund amount returns empty, and callers treat that like a failed refund.
                // The detail-page status change then sets AuditRejected, and the distribution flow
                // leaves the after-sales order unfinished.
                if (afterSalesOrders.RefundMoney == 0.00m)
                {
                    _logger.LogInformation(
                        $"-----Admin：OrderPayRefundFunctionAsync，退款金额为0，无需走微信退款，AfterSalesOrderId：{afterSalesOrders.Id}！");
                    return response;
                }

                _logger.LogInformation($"-----Admin：OrderPayRefundFunctionAsync，售后微信退款申请，AfterSalesOrderId：{afterSalesOrders.Id}！");
                var refundNo = IdWorkHelper.CreateBusinessNo(IdWorkHelper.Create().NextId().ToString());
                response = "ok";
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into the empty result.
                _logger.LogError(e, "售后微信退款异常！");
            }
            return response;
        }

        /// <summary>
        /// 退款回调
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<RefundCallbackResponseDto> RefundCallbackFunctionAsync(Guid appId)
        {
            // The code is "SUCCESS" once the body has been read and logged, and "FAIL" only if
            // reading throws. The body is not parsed, so no order state changes here.
            var response=new RefundCallbackResponseDto();
            try
            {
                var heads = _httpContextAccessor.HttpContext.Request.Headers;
                var body = _httpContextAccessor.HttpContext.Request.Body;
                // The body is read to the end as UTF-8 in one pass. Disposing the reader also
                // disposes the request body stream, so nothing later in the request can read the
                // body again.
                using var reader = new StreamReader(body, Encoding.UTF8);
                var content = await reader.ReadToEndAsync();
                _logger.LogInformation($"-----Admin：RefundCallbackFunctionAsync，微信退款回调通知，appId：{appId}，content：{content}");
                response.code= "SUCCESS";
            }
            catch (Exception e)
            {
                _logger.LogError(e, "微信退款回调通知异常！");
                response.code = "FAIL";
            }
            return response;
        }

        /// <summary>
        /// 分销采购订单退款（（创建、支付后）库存不足、系统发货超lmg商品超时），发起售后申请
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<string> ShopDistributionOrderAfterSalesAsync(Guid orderId)
        {
            // Returns "ok" once the whole batch is saved. It returns empty when the order, its
            // total order or its goods are missing, or on an exception.
            var response = string.Empty;
            try
            {
                var shopOrder = await _ordersRepository.FindAsync(x => x.Id == orderId);
                if (shopOrder == null)
                {
                    return response;
                }

                var shopTotalOrder = await _totalOrdersRepository.FindAsync(x => x.Id == shopOrder.TotalOrderId);
                if (shopTotalOrder == null)
                {
                    return response;
                }
                // With no order goods there is nothing to refund, so the method stops before
                // creating any after-sales order.
                var shopOrderGoods = await _orderGoodsRepository.GetListAsync(x => x.OrderId == shopOrder.Id);
                if (!shopOrderGoods.Any())
                {
                    return response;
                }

                _logger.LogInformation($"-----Admin：ShopDistributionOrderAfterSalesAsync，分销采购订单创建失败，系统发起售后开始，OrderId：{orderId}！");
                // Existing after-sales orders for this shop order, and their goods rows, are
                // loaded once and then matched to each order goods by ShopOrderGoodsId. A second
                // call therefore reuses the after-sales orders from the first call instead of
                // creating duplicates.
                var shopAfterSalesOrderList = await _afterSalesOrdersRepository.GetListAsync(x => x.OrderId == shopOrder.Id);
                var shopAfterSalesOrderIds = shopAfterSalesOrderList.Select(x => x.Id).ToList();
                var shopAfterSalesOrderGoodsList = await _afterSalesOrderGoodsRepository.GetListAsync(x => shopAfterSalesOrderIds.Contains(x.AfterSalesOrderId));
                var updateShopAfterSalesOrderList = new List<AfterSalesOrders>();
                var newShopAfterSalesOrderList = new List<AfterSalesOrders>();
                var newShopAfterSalesOrderGoodList = new List<AfterSalesOrderGoods>();
                var newShopAfterSalesOrderRecordList = new List<AfterSalesOrderRecords>();
                // Each order goods ends up with one after-sales order, placed in either the update
                // list or the new list, never both.
                foreach (var item in shopOrderGoods)
                {
                    AfterSalesOrderGoods shopAfterSalesOrderGoods = null;
                    var shopAfterSalesOrders = shopAfterSalesOrderList.FirstOrDefault(x=>x.ShopOrderGoodsId== item.Id);
                    // A reused after-sales order keeps its current status. If its goods row is
                    // missing, the refund step below is skipped for it.
                    if (shopAfterSalesOrders != null)
                    {
                        //售后订单已存在
                        var afterSalesOrderGoods = shopAfterSalesOrderGoodsList.FirstOrDefault(x => x.AfterSalesOrderId == shopAfterSalesOrders.Id);
                        if (afterSalesOrderGoods != null)
                        {
                            shopAfterSalesOrderGoods = afterSalesOrderGoods;
                        }
                        updateShopAfterSalesOrderList.Add(shopAfterSalesOrders);
                    }
                    else
                    {
                        //（创建、支付后）库存不足、系统发货超lmg商品超时，系统发起退款
                        shopAfterSalesOrders=await _afterSalesOrdersManager.CreateAsync(shopTotalOrder.SiteCode, shopTotalOrder.ChannelCode, AfterSaleStatus.WaitAudited, RefundStatus.NotRefund, AfterSaleType.Refund, AfterSaleGoodsStatus.NotSend, "其他", string.Empty, string.Empty, item.Count, item.ActualPrice, shopTotalOrder.Id, shopTotalOrder.TotalNo, shopOrder.Id, shopOrder.No, item.Id, OperatorType.Administrators);
                        // CreatorId is taken from the order goods' UserId, not from the current
                        // user.
                        shopAfterSalesOrders.CreatorId = item.UserId;
                        newShopAfterSalesOrderList.Add(shopAfterSalesOrders);
                        // The after-sales goods row copies the order goods' goods and SKU
                        // identity, display fields, type, gift flag, count, ActualPrice and
                        // UsedPoints.
                        shopAfterSalesOrderGoods = await _afterSalesOrderGoodsManager.CreateAsync(shopTotalOrder.SiteCode, shopTotalOrder.ChannelCode, shopAfterSalesOrders.Id, shopAfterSalesOrders.No, item.GoodsId, item.GoodsCode, item.GoodsName, item.SKUId, item.SKUCode, item.SKUName, item.Title, item.SKUThumb, item.Specifications, item.Type, item.IsGift, item.Count, item.ActualPrice, item.UsedPoints);
                        newShopAfterSalesOrderGoodList.Add(shopAfterSalesOrderGoods);
                        // The opening record is written at WaitAudited with a fixed system
                        // message. NegotiationHistory then fills it in using the current user's
                        // name.
                        var shopAfterSalesOrderRecords = await _afterSalesOrderRecordsManager.CreateAsync(shopTotalOrder.SiteCode, shopTotalOrder.ChannelCode, shopAfterSalesOrders.Id, shopAfterSalesOrders.No, AfterSaleType.Refund, AfterSaleStatus.WaitAudited, string.Empty, string.Empty, "分销采购订单失败，系统发起退款", Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, OperatorType.Administrators);
                        await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecords, shopAfterSalesOrderGoods, CurrentUser.Name, OperatorType.Administrators);
                        newShopAfterSalesOrderRecordList.Add(shopAfterSalesOrderRecords);
                        _logger.LogInformation($"-----Admin：ShopDistributionOrderAfterSalesAsync，创建售后订单信息，OrderId：{orderId}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");
                    }

                    // A refund is tried only while the after-sales order is WaitAudited or
                    // SystemClose and its goods row is known. Other statuses, such as an order
                    // already at FinishRefund, go straight to the status sync below.
                    if ((shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.WaitAudited ||
                         shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.SystemClose) &&
                        shopAfterSalesOrderGoods != null)
                    {
                        _logger.LogInformation($"-----Admin：ShopDistributionOrderAfterSalesAsync，系统发起售后订单退款，OrderId：{orderId}，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");
                        var refund = await OrderPayRefundFunctionAsync(shopAfterSalesOrders);
                        // Only a non-empty refund result moves the order to FinishRefund, with a
                        // finish time of DateTime.Now (server local time) and RefundStatus
                        // Refunded. Otherwise the order keeps the status it had.
                        if (!string.IsNullOrEmpty(refund))
                        {
                            var shopAfterSalesOrderRecordsComplated = await _afterSalesOrdersManager.UpdateAfterSaleStatus(shopAfterSalesOrders, AfterSaleStatus.FinishRefund, Guid.Empty, string.Empty, string.Empty, string.Empty, OperatorType.Administrators);
                            await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecordsComplated, shopAfterSalesOrderGoods, CurrentUser.Name, OperatorType.Administrators);
                            newShopAfterSalesOrderRecordList.Add(shopAfterSalesOrderRecordsComplated);
                            await _afterSalesOrdersManager.UpdateAfterSaleOrderFinishTime(shopAfterSalesOrders, DateTime.Now);
                            await _afterSalesOrdersManager.UpdateAfterSaleOrderRefundStatus(shopAfterSalesOrders, RefundStatus.Refunded);
                        }
                    }
                    // The order goods status is refreshed for every item, refunded or not. The
                    // UpdateManyAsync below saves it.
                    await _totalOrderManager.UpdateShopOrderGoodsAfterSaleStatus(item, shopAfterSalesOrders.AfterSaleStatus);
                    _logger.LogInformation($"-----Admin：ShopDistributionOrderAfterSalesAsync，修改订单商品售后状态，OrderId：{orderId}，ShopOrderGoodsId：{item.Id}，AfterSaleStatus：{shopAfterSalesOrders.AfterSaleStatus}！");
                }
                // Batch saves run after the loop: reused orders are updated; new orders, goods and
                // records are inserted; then every order goods is updated. The Redis and
                // commission steps come only after these calls.
                await _afterSalesOrdersRepository.UpdateManyAsync(updateShopAfterSalesOrderList);
                await _afterSalesOrdersRepository.InsertManyAsync(newShopAfterSalesOrderList);
                await _afterSalesOrderGoodsRepository.InsertManyAsync(newShopAfterSalesOrderGoodList);
                await _afterSalesOrderRecordsRepository.InsertManyAsync(newShopAfterSalesOrderRecordList);
                await _orderGoodsRepository.UpdateManyAsync(shopOrderGoods);
                _logger.LogInformation($"-----Admin：ShopDistributionOrderAfterSalesAsync，保存售后订单信息！");
                var shopAfterSalesOrderListComplated = new List<AfterSalesOrders>();
                if (updateShopAfterSalesOrderList.Any())
                {
                    shopAfterSalesOrderListComplated.AddRange(updateShopAfterSalesOrderList);
                }
                if (newShopAfterSalesOrderList.Any())
                {
                    shopAfterSalesOrderListComplated.AddRange(newShopAfterSalesOrderList);
                }
                // Reused and new after-sales orders are combined here. Only the FinishRefund ones
                // publish to the stream and are considered for commission rollback.
                foreach (var item in shopAfterSalesOrderListComplated)
                {
                    if (item.AfterSaleStatus == AfterSaleStatus.FinishRefund)
                    {
                        await _distributedCacheExtension.StreamAddManyAsync("ShopOrderGoodsStreamKey", new List<NameValueEntry>{new ("ShopOrderGoodsId", item.ShopOrderGoodsId.ToString())});
                        _logger.LogInformation($"-----Admin：ShopDistributionOrderAfterSalesAsync，售后订单写入Redis完成，ShopOrderGoodsId：{item.ShopOrderGoodsId}！");
                        if (item.AfterSaleType == AfterSaleType.Refund ||
                            item.AfterSaleType == AfterSaleType.Retreatment)
                        {
                            // Commission rollback also needs the matching order goods to have a
                            // non-empty FirstDistributionUserId.
                            var ordersGoods = shopOrderGoods.FirstOrDefault(x => x.Id == item.ShopOrderGoodsId);
                            if (ordersGoods != null)
                            {
                                if (ordersGoods.FirstDistributionUserId != null && ordersGoods.FirstDistributionUserId != Guid.Empty)
                                {
                                    await _shopDistributionAdminAppService.ShopDistributionCommissionRollBackAsync(
                                        ordersGoods.Id);
                                    _logger.LogInformation(
                                        $"-----Admin：ShopDistributionOrderAfterSalesAsync，售后订单佣金信息回滚（退款）完成，ShopOrderGoodsId：{ordersGoods.Id}！");
                                }
                            }
                        }
                    }
                }

                // The shop order is closed only when every order goods has a finished refund. For
                // example, 3 goods with 3 FinishRefund orders closes it, while 3 goods with 2
                // leaves it open. Each goods has one after-sales order, so the count cannot exceed
                // the goods count.
                var complateCount= shopAfterSalesOrderListComplated.Where(x => x.AfterSaleStatus == AfterSaleStatus.FinishRefund).Count();
                if (shopOrderGoods.Count == complateCount)
                {
                    var orderStock = await _shopOrdersAdminAppService.CloseOrderAsync(shopOrder.Id);
                }

                // The coupon is returned only when this shop order is the only order under its
                // total order. If sibling orders exist, the coupon stays used. This check does not
                // depend on how many refunds succeeded.
                var orderList=await _ordersRepository.GetListAsync(x => x.TotalOrderId == shopTotalOrder.Id&&x.Id!=shopOrder.Id);
                if (!orderList.Any())
                {
                    //退优惠券
                    var orderGrouponList=await _orderGrouponRepository.GetListAsync(x => x.TotalOrderId == shopTotalOrder.Id);
                    // Only the first groupon row of the total order is considered. The matching
                    // user coupon must be marked used, belong to that coupon id, and carry that
                    // exact user coupon id.
                    var orderGroupon = orderGrouponList.FirstOrDefault();
                    if (orderGroupon != null)
                    {
                        var userCoupons = (await _userCouponsRepository.GetListAsync(x => x.IsUsed == true && x.CouponsId == orderGroupon.GrouponId&&x.Id==orderGroupon.UserGrouponId)).FirstOrDefault();
                        if (userCoupons != null)
                        {
                            // Marks the coupon as unused, and the next call saves it.
                            await _userCouponsManager.UpdateIsUsedAsync(userCoupons, false);
                            await _userCouponsRepository.UpdateAsync(userCoupons);
                            _logger.LogInformation($"-----Admin：ShopDistributionOrderAfterSalesAsync，售后退款退回优惠券，TotalOrderId：{shopTotalOrder.Id}，UserGrouponId：{orderGroupon.Id}！");
                        }
                    }
                }
                response = "ok";
            }
            catch (Exception e)
            {
                _logger.LogError(e, "系统发起售后退款异常！");
            }
            return response;
        }

        /// <summary>
        /// 状态变更（管理员在订单详情操作）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<AfterSaleStatusChangeResponseDto> AfterSaleStatusChangeAsync(Guid id,OrderAfterSaleStatusChangeRequestDto input)
        {
           // Follows the same flow as the list-page overload, with three additions. A refund can
           // go through the split-refund confirm helper. A failed refund sets AuditRejected. A
           // Refund-type move to RefundClose can cancel a pending split refund.
           var response = new AfterSaleStatusChangeResponseDto();
           try
            {
                var shopAfterSalesOrders = await _afterSalesOrdersRepository.FindAsync(x => x.Id == id);
                if (shopAfterSalesOrders == null)
                {
                    return response;
                }
                // Compared against the status in the nested AfterSaleStatusChangeRequestDto. An
                // unchanged status returns success without writing.
                if (shopAfterSalesOrders.AfterSaleStatus == input.AfterSaleStatusChangeRequestDto.AfterSaleStatus)
                {
                    response.Result = true;
                    return response;
                }

               var shopOrdersGoodsQuery =await _orderGoodsRepository.GetQueryableAsync();
                // The order goods row must match both ShopOrderGoodsId and OrderId, otherwise
                // Result stays unset.
                var ordersGoods = shopOrdersGoodsQuery.FirstOrDefault(x => x.Id == shopAfterSalesOrders.ShopOrderGoodsId && x.OrderId == shopAfterSalesOrders.OrderId);
                if (ordersGoods == null)
                {
                    return response;
                }

                // A change marked OperatorType.LinkedMall is refused when a LinkedMall sub-order
                // after-sale link already exists for this order.
                if (input.AfterSaleStatusChangeRequestDto.OperatorType == OperatorType.LinkedMall)
                {
                    var shopLinkedMallSubscriptionAfterSaleQuery =await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync();
                    var shopLinkedMallSubscriptionAfterSale = shopLinkedMallSubscriptionAfterSaleQuery.FirstOrDefault(x => x.AfterSaleOrderId == shopAfterSalesOrders.Id);
                    if (shopLinkedMallSubscriptionAfterSale != null)
                    {
                        return response;
                    }
                }
                
                var shopLinkedMallSubOrderAfterSaleQuery =await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync();
                var shopLinkedMallSubOrderAfterSale = shopLinkedMallSubOrderAfterSaleQuery.FirstOrDefault(x => x.AfterSaleOrderId == shopAfterSalesOrders.Id);
               var shopAfterSalesOrderRecordsList = new List<AfterSalesOrderRecords>();
                // The returned record for the requested step is collected for the batch insert.
                // NegotiationHistory enriches it with the after-sales goods row.
                var shopAfterSalesOrderRecords = await _afterSalesOrdersManager.UpdateAfterSaleStatus(shopAfterSalesOrders, input.AfterSaleStatusChangeRequestDto.AfterSaleStatus, input.AfterSaleStatusChangeRequestDto.LogisticsId, input.AfterSaleStatusChangeRequestDto.LogisticsNo, string.Empty, input.AfterSaleStatusChangeRequestDto.Message, OperatorType.LinkedMall);
               var shopAfterSalesOrderGoodQuery =await _afterSalesOrderGoodsRepository.GetQueryableAsync();
                var afterSalesOrderGood=shopAfterSalesOrderGoodQuery.FirstOrDefault(x => x.AfterSalesOrderId == id);
                await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecords, afterSalesOrderGood, string.Empty, OperatorType.LinkedMall);
                shopAfterSalesOrderRecordsList.Add(shopAfterSalesOrderRecords);
                _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，售后订单状态变更，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，AfterSaleType：{shopAfterSalesOrders.AfterSaleType}，AfterSaleStatus：{shopAfterSalesOrders.AfterSaleStatus}！");
                // isRefund follows the same per-type rule as the list overload. isCancel is set
                // only when a Refund-type order moves to RefundClose.
                var isRefund = false;
                var isCancel = false;
                switch (shopAfterSalesOrders.AfterSaleType)
                {
                    case AfterSaleType.Refund:
                        if (input.AfterSaleStatusChangeRequestDto.AfterSaleStatus == AfterSaleStatus.PrepareRefund)
                        {
                            isRefund = true;
                        }
                        if (input.AfterSaleStatusChangeRequestDto.AfterSaleStatus == AfterSaleStatus.RefundClose)
                        {
                            isCancel = true;
                        }
                        break;
                    case AfterSaleType.Retreatment:
                        if (input.AfterSaleStatusChangeRequestDto.AfterSaleStatus == AfterSaleStatus.WaitGetGood)
                        {
                            isRefund = true;
                        }
                        break;
                    case AfterSaleType.RefundCertificate:
                        break;
                }

                if (isRefund)
                {
                    //退款处理
                    _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，售后订单退款开始，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");
                    string refund;
                    // A non-null RefundConfirmRequestDto selects the split-refund confirm helper.
                    // Without it, OrderPayRefundFunctionAsync is used.
                    if (input.RefundConfirmRequestDto != null)
                    {
                        //宝付
                        _logger.LogInformation($"----宝付退款确认流程---");
                        refund = await BaoFuRefundConfirmFunctionAsync(input.RefundConfirmRequestDto, shopAfterSalesOrders);
                    }
                    else
                    {
                        //微信
                        refund = await OrderPayRefundFunctionAsync(shopAfterSalesOrders);
                    }

                    // An empty result means the refund did not go through. A second
                    // UpdateAfterSaleStatus moves the order to AuditRejected with its own record,
                    // so two records are saved. For example, a Refund order moved to PrepareRefund
                    // with a RefundMoney of 0 ends as AuditRejected with two new records.
                    if (string.IsNullOrEmpty(refund))
                    {
                        _logger.LogError($"-----Admin：AfterSaleStatusChangeAsync，售后订单退款申请失败，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，失败原因：{refund}！");
                        var shopAfterSalesOrderRecordsComplated = await _afterSalesOrdersManager.UpdateAfterSaleStatus(shopAfterSalesOrders, AfterSaleStatus.AuditRejected, Guid.Empty, string.Empty, string.Empty, string.Empty, OperatorType.LinkedMall);
                        await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecordsComplated, afterSalesOrderGood, string.Empty, OperatorType.LinkedMall);
                        shopAfterSalesOrderRecordsList.Add(shopAfterSalesOrderRecordsComplated);
                        _logger.LogInformation( $"-----Admin：AfterSaleStatusChangeAsync，售后订单退款申请失败，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，修改售后订单状态：{AfterSaleStatus.AuditRejected}！");
                    }
                    else
                    {
                        _logger.LogInformation( $"-----Admin：AfterSaleStatusChangeAsync，售后订单退款申请成功，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}！");
                        var shopAfterSalesOrderRecordsComplated = await _afterSalesOrdersManager.UpdateAfterSaleStatus(shopAfterSalesOrders, AfterSaleStatus.FinishRefund, Guid.Empty, string.Empty, string.Empty, string.Empty, OperatorType.LinkedMall);
                        await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecordsComplated, afterSalesOrderGood, string.Empty, OperatorType.LinkedMall);
                        shopAfterSalesOrderRecordsList.Add(shopAfterSalesOrderRecordsComplated);
                        await _afterSalesOrdersManager.UpdateAfterSaleOrderFinishTime(shopAfterSalesOrders, DateTime.Now);
                        await _afterSalesOrdersManager.UpdateAfterSaleOrderRefundStatus(shopAfterSalesOrders, RefundStatus.Refunded);
                        _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，售后订单退款申请成功，ShopAfterSalesOrderId：{shopAfterSalesOrders.Id}，修改售后订单状态：{AfterSaleStatus.FinishRefund}！");
                    }
                }

                // The cancel call runs only when a cancel DTO is supplied. Without one, the
                // RefundClose change is saved with no cancel call.
                if (isCancel && input.RefundCancelRequestDto != null)
                {
                    _logger.LogInformation($"----分账退款撤销开始-----");
                   // The cancel call is synchronous. The Pending split-refund application for this
                   // after-sales order is looked up whatever the cancel outcome.
                   var cancelResponse= RealTimeIndependentAccountRefund.RefundCancel(input.RefundCancelRequestDto);
                   var refundApply = await _orderPaySplitRefundApplyRepository.FindAsync(x =>
                       x.AfterSaleOrderId == shopAfterSalesOrders.Id &&
                       x.Status == OrderPaySplitRefundApplyStatus.Pending);
                   // The application is marked Canceled only when both Success and Result.Result
                   // are true. Either failure returns before the InsertManyAsync and UpdateAsync
                   // calls below, with Result unset.
                   if (cancelResponse.Success)
                   {
                       if (cancelResponse.Result.Result)
                       {
                           _logger.LogInformation($"分销退款撤销成功");
                           await _orderPaySplitRefundApplyManager.UpdateStatusAsync(refundApply,
                               OrderPaySplitRefundApplyStatus.Canceled);
                       }
                       else
                       {
                           _logger.LogInformation($"分销退款撤销失败");
                           return response;
                       }
                   }
                   else
                   {
                       _logger.LogInformation($"分销退款撤销接口调用失败");
                       return response;
                   }
                }

                // Same save order as the list overload: records, then the after-sales order, then
                // the order goods status taken from the final after-sales status.
                await _afterSalesOrderRecordsRepository.InsertManyAsync(shopAfterSalesOrderRecordsList);
                await _afterSalesOrdersRepository.UpdateAsync(shopAfterSalesOrders);
                _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，保存售后订单信息！");
                await _totalOrderManager.UpdateShopOrderGoodsAfterSaleStatus(ordersGoods, shopAfterSalesOrders.AfterSaleStatus);
                await _orderGoodsRepository.UpdateAsync(ordersGoods);
                _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，修改订单商品售后状态，ShopOrderGoodsId：{ordersGoods.Id}，AfterSaleStatus：{shopAfterSalesOrders.AfterSaleStatus}！");
                // Same finished-refund steps as the list overload: stream entry first, then
                // commission rollback for Refund or Retreatment goods that have a first
                // distribution user.
                if (shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.FinishRefund)
                {
                    await _distributedCacheExtension.StreamAddManyAsync("ShopOrderGoodsStreamKey", new List<NameValueEntry> { new("ShopOrderGoodsId", shopAfterSalesOrders.ShopOrderGoodsId.ToString()) });
                    _logger.LogInformation($"-----Admin：AfterSaleStatusChangeAsync，售后订单写入Redis完成，ShopOrderGoodsId：{shopAfterSalesOrders.ShopOrderGoodsId}");
                    if (shopAfterSalesOrders.AfterSaleType == AfterSaleType.Refund ||
                        shopAfterSalesOrders.AfterSaleType == AfterSaleType.Retreatment)
                    {
                        if (ordersGoods.FirstDistributionUserId != null &&
                            ordersGoods.FirstDistributionUserId != Guid.Empty)
                        {
                            await _shopDistributionAdminAppService
                                .ShopDistributionCommissionRollBackAsync(ordersGoods.Id);
                            _logger.LogInformation(
                                $"-----Admin：AfterSaleStatusChangeAsync，售后订单佣金信息回滚（退款）完成，ShopOrderGoodsId：{ordersGoods.Id}");
                        }
                    }
                }

                response = new AfterSaleStatusChangeResponseDto()
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "售后订单状态变更异常！");
            }
            return response;
        }

        /// <summary>
        /// 宝付分账退款确认
        /// </summary>
        /// <param name="inputRefundConfirmRequestDto"></param>
        /// <param name="afterSalesOrders"></param>
        /// <returns></returns>
        private async Task<string> BaoFuRefundConfirmFunctionAsync(RealTimeIndependentAccountRefundConfirmRequestDto inputRefundConfirmRequestDto,AfterSalesOrders afterSalesOrders)
        {
            // Returns "ok" only when a refund row has been created. A failed check, a failed
            // confirm call, a Failed refund status or an exception all return empty, which the
            // caller turns into AuditRejected.
            var response = string.Empty;
            try
            {
                var shopTotalOrder = await _totalOrdersRepository.FindAsync(afterSalesOrders.TotalOrderId);
                if (shopTotalOrder == null)
                {
                    return response;
                }

                // The total order's CreatorId must equal the after-sales order's CreatorId.
                if (shopTotalOrder.CreatorId != afterSalesOrders.CreatorId)
                {
                    return response;
                }

                // Only a total order whose PaymentStatus is Payment can be refunded.
                if (!(shopTotalOrder.PaymentStatus == PaymentStatus.Payment))
                {
                    return response;
                }

                var shopOrderPayments = await _orderPaymentsRepository.FindAsync(x=>x.OrderId== shopTotalOrder.Id);
                if (shopOrderPayments == null)
                {
                    return response;
                }

                // An existing refund row means this after-sales order was already handled.
                // Returning empty here makes a repeated confirm end as AuditRejected in the
                // caller.
                var shopAfterSalesOrderRefund =await _afterSalesOrderRefundRepository.FindAsync(x=>x.AfterSalesOrderId==afterSalesOrders.Id);
                if (shopAfterSalesOrderRefund != null)
                {
                    _logger.LogInformation( $"-----Admin：BaoFuRefundConfirmFunctionAsync，售后订单已退款，AfterSalesOrderId：{afterSalesOrders.Id}！");
                    return response;
                }

                // A Pending split-refund application must exist for this after-sales order and
                // total order. Its RefundReason is reused for the refund row below.
                var splitRefundApply = await _orderPaySplitRefundApplyRepository.FindAsync(x =>
                    x.AfterSaleOrderId == afterSalesOrders.Id && x.TotalOrderId == afterSalesOrders.TotalOrderId &&
                    x.Status == OrderPaySplitRefundApplyStatus.Pending);
                if (splitRefundApply == null)
                {
                    return response;
                }

                // A zero RefundMoney returns empty before any external call, and the application
                // stays Pending.
                if (afterSalesOrders.RefundMoney == 0)
                {
                    _logger.LogInformation($"-----Admin：BaoFuRefundConfirmFunctionAsync，退款金额为0，无需退款，AfterSalesOrderId：{afterSalesOrders.Id}！");
                    return response;
                }

                _logger.LogInformation($"-----Admin：BaoFuRefundConfirmFunctionAsync，售后分账退款申请确认通过，AfterSalesOrderId：{afterSalesOrders.Id}！");
                // The confirm call is synchronous. When Success is false, the serialized request
                // and response are logged, empty is returned, and the application stays Pending.
                var refundResponse = RealTimeIndependentAccountRefund.RefundConfirm(inputRefundConfirmRequestDto);
                if (!refundResponse.Success)
                {
                    _logger.LogError($"-----Admin：BaoFuRefundConfirmFunctionAsync，分账退款确认失败，Request：{JsonConvert.SerializeObject(inputRefundConfirmRequestDto)}，Response：{JsonConvert.SerializeObject(refundResponse)}！");
                    return response;
                }
                else
                {
                    _logger.LogInformation($"-----Admin：BaoFuRefundConfirmFunctionAsync，分账退款申请确认成功，Request：{JsonConvert.SerializeObject(inputRefundConfirmRequestDto)}，Response：{JsonConvert.SerializeObject(refundResponse)}！");
                }

                // Status codes map as follows: "F" to Failed, "S" to Successful, and "P", any
                // other code or a null code to Processing. For example, "X" is treated as still
                // processing.
                var refundStatus = refundResponse.Result.RefundStatus;
                var splitRefundApplyStatus = refundStatus switch
                {
                    "F" => OrderPaySplitRefundApplyStatus.Failed,
                    "S" => OrderPaySplitRefundApplyStatus.Successful,
                    "P" => OrderPaySplitRefundApplyStatus.Processing,
                    _ => OrderPaySplitRefundApplyStatus.Processing
                };
                // A null ErrorMsg is stored as an empty string.
                await _orderPaySplitRefundApplyManager.UpdateStatusAsync(splitRefundApply, splitRefundApplyStatus,
                    refundResponse.ErrorMsg??"");
                _logger.LogInformation($"-----Admin：BaoFuRefundConfirmFunctionAsync，更新分账退款申请状态");
                // Only Failed stops here. Processing and Successful both go on to create the
                // refund row, and the caller treats both as success.
                if (splitRefundApplyStatus == OrderPaySplitRefundApplyStatus.Failed)
                {
                    return response;
                }
                
                // The refund row records the returned RefundOrderId, the application's reason, the
                // payment TradeNo, the TotalNo and the RefundMoney, with status Refunding even
                // when the application is Successful. Once this row exists, both refund helpers
                // stop at their existing-refund check for this after-sales order.
                shopAfterSalesOrderRefund=await _afterSalesOrderRefundManager.CreateAsync(afterSalesOrders.Id, afterSalesOrders.No, string.Empty, refundResponse.Result.RefundOrderId, splitRefundApply.RefundReason, shopOrderPayments.TradeNo, shopTotalOrder.TotalNo, afterSalesOrders.RefundMoney, RefundStatus.Refunding, string.Empty);
                await _afterSalesOrderRefundRepository.InsertAsync(shopAfterSalesOrderRefund);
                response = "ok";
            }
            catch (Exception e)
            {
                _logger.LogError(e, "售后宝付退款退款异常！");
            }
            return response;
        }
    }
}
