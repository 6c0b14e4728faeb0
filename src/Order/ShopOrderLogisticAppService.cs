/*
 * Fetches parcel tracking from an external courier-tracking HTTP service and shapes it for the
 * shop's order and after-sales screens, and also pages the list of logistics companies.
 * GetShopOrderLogistic makes the outbound call, and AnalysisLogistic turns the raw reply into a
 * Logistic view. GetTotalOrderLogisticAsync and GetAfterSaleOrderLogisticAsync each choose between
 * a live call and a stored JSON snapshot of an earlier reply, then parse it with AnalysisLogistic.
 * Every public method catches its own exceptions, logs them and returns an empty result instead of
 * throwing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Common.Helper.Net;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.Logistic;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// Every method requires an authenticated user. The class is registered both under the admin
    /// interface and under its default interfaces and itself, so either interface resolves to this
    /// one implementation.
    /// </summary>
    [Authorize]
    [ExposeServices(typeof(IShopOrderLogisticAdminAppService), IncludeDefaults = true, IncludeSelf = true)]
    public class ShopOrderLogisticAppService : ApplicationService, IShopOrderLogisticAppService, IShopOrderLogisticAdminAppService
    {
        /// <summary>
        /// Used only by GetShopOrderLogistic, through HttpClientHelper, to build the client for the
        /// tracking request.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly Microsoft.Extensions.Logging.ILogger<ShopOrderLogisticAppService> _logger;
        private readonly IOrdersRepository _ordersRepository;
        private readonly IOrderLogisticsRepository _orderLogisticsRepository;
        private readonly OrderLogisticsManager _orderLogisticsManager;
        private readonly IAfterSalesOrdersRepository _afterSalesOrdersRepository;
        private readonly IAfterSalesOrderRecordsRepository _afterSalesOrderRecordsRepository;
        private readonly AfterSalesOrderRecordsManager _afterSalesOrderRecordsManager;
        private readonly Site.Site.ISitesRepository _sitesRepository;
        private readonly Site.Common.ILogisticsCompaniesRepository _logisticsCompaniesRepository;
        private readonly ITotalOrdersRepository _totalOrdersRepository;
        private readonly IOrderAddressesRepository _orderAddressesRepository;
        public ShopOrderLogisticAppService(IHttpClientFactory httpClientFactory,
            Microsoft.Extensions.Logging.ILogger<ShopOrderLogisticAppService> logger,
            IOrdersRepository ordersRepository,
            IOrderLogisticsRepository orderLogisticsRepository,
            OrderLogisticsManager orderLogisticsManager,
            IAfterSalesOrdersRepository afterSalesOrdersRepository,
            IAfterSalesOrderRecordsRepository afterSalesOrderRecordsRepository,
            AfterSalesOrderRecordsManager afterSalesOrderRecordsManager,
            Site.Site.ISitesRepository sitesRepository,
            Site.Common.ILogisticsCompaniesRepository logisticsCompaniesRepository,
            ITotalOrdersRepository totalOrdersRepository,
            IOrderAddressesRepository orderAddressesRepository)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _ordersRepository = ordersRepository;
            _orderLogisticsRepository = orderLogisticsRepository;
            _orderLogisticsManager = orderLogisticsManager;
            _afterSalesOrdersRepository = afterSalesOrdersRepository;
            _afterSalesOrderRecordsRepository = afterSalesOrderRecordsRepository;
            _afterSalesOrderRecordsManager = afterSalesOrderRecordsManager;
            _sitesRepository = sitesRepository;
            _logisticsCompaniesRepository = logisticsCompaniesRepository;
            _totalOrdersRepository = totalOrdersRepository;
            _orderAddressesRepository = orderAddressesRepository;
        }

        /// <summary>
        /// 调用第三方接口获取物流信息
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<GetLogisticResponseDto> GetShopOrderLogistic(GetLogisticRequestDto input)
        {
            // Starts as an empty DTO, so a failed call or an exception hands callers a default
            // object rather than null.
            GetLogisticResponseDto response = new();
            try
            {
                // Host, path and app code all come from the LogisticConfig section of
                // configuration, so the endpoint and credential can change without code changes.
                var host = ConfigHelper.Configuration["LogisticConfig:Host"];
                _logger.LogInformation($"-----物流接口Host:{host}");
                if (host.Contains("https://"))
                {
                    // This sets a process-wide static callback on ServicePointManager, not a
                    // setting on this request's client.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                var path = ConfigHelper.Configuration["LogisticConfig:Path"];
                _logger.LogInformation($"-----物流接口Path:{path}");
                var appCode = ConfigHelper.Configuration["LogisticConfig:AppCode"];

                // Query values are inserted as they are. For example, Number "SF123" and Mobile
                // "1234" give ...?mobile=1234&number=SF123&type= followed by whatever Type holds;
                // callers in this class never set Type.
                string url = $"{host}{path}?mobile={input.Mobile}&number={input.Number}&type={input.Type}";
                _logger.LogInformation($"-----物流接口地址Url:{url}");

                // The service authenticates with an "APPCODE <code>" Authorization header rather
                // than a bearer token.
                Dictionary<string, string> headers = new()
                {
                    { "Authorization", "APPCODE " + appCode }
                };
                // The reply is deserialized straight into GetLogisticResponseDto, and the body is
                // sent as an empty string because this is a GET.
                var result = await HttpClientHelper.Create(_httpClientFactory).ExecuteAsync<
                    GetLogisticResponseDto>(url, HttpMethod.Get, string.Empty, headers);
                // Only a reply whose success flag is set replaces the empty response. A failed
                // reply is logged and dropped, so callers cannot tell a service failure from an
                // exception.
                if (result.success)
                {
                    _logger.LogInformation("-----获取物流信息成功，返回信息：" + JsonHelper.SerializeObject(result));
                    response = result;
                }
                else
                {
                    _logger.LogError("-----获取物流信息失败，错误信息:" + JsonHelper.SerializeObject(result));
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取物流信息异常！");
            }
            return response;
        }

        /// <summary>
        /// Accepts a certificate only when there are no SSL policy errors, which matches the
        /// default validation outcome.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate,
               X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {

            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// 获取合单物流信息
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<List<GetShopOrderLogisticResponseDto>> GetTotalOrderLogisticAsync(Guid id)
        {
            // Stays an empty list unless the whole method finishes, because result is copied into
            // it only at the end.
            List<GetShopOrderLogisticResponseDto> response = new();
            try
            {
                // Owner check: the combined order must belong to the current user, otherwise an
                // empty list comes back.
                var totalOrder = await _totalOrdersRepository.FindAsync(x => x.Id == id && x.CreatorId == CurrentUser.Id);
                if (totalOrder == null)
                {
                    return response;
                }
                List<GetShopOrderLogisticResponseDto> result = new();
                // Sub-orders of the combined order. Each one can have several logistics rows, and
                // each row becomes one entry in the result.
                var order = await _ordersRepository.GetListAsync(x => x.TotalOrderId == totalOrder.Id);
                if (order.Any())
                {
                    var orderIds = order.Select(x => x.Id).ToList();
                    // Left as an IQueryable, so the Any check, the foreach loop and
                    // UpdateManyAsync each run it against the store.
                    var logisticsList = (await _orderLogisticsRepository.GetQueryableAsync()).Where(x => orderIds.Contains(x.OrderId));
                    if (logisticsList.Any())
                    {
                        // Addresses are loaded once for all sub-orders and matched per row in
                        // memory. Only addresses whose SaleStatus is Normal take part, so a row
                        // with no such address is queried with an empty mobile.
                        var orderAddressList = await _orderAddressesRepository.GetListAsync(x => orderIds.Contains(x.OrderId) && x.SaleStatus == QuaviNia.XTime.Site.Enum.OrderStatus.Normal);
                        foreach (var item in logisticsList)
                        {
                            // Each entry always carries LogisticsNo. Logistic is filled only when
                            // tracking could be read.
                            GetShopOrderLogisticResponseDto logistics = new()
                            {
                                LogisticsNo = item.LogisticsNo,
                            };
                            //未发货取实时物流信息
                            var orderModel = order.FirstOrDefault(x => x.Id == item.OrderId);
                            // A row whose order is not among the loaded sub-orders is still added,
                            // but with only its tracking number.
                            if (orderModel != null)
                            {
                                // Orders waiting for receipt, and parcels with no stored tracking yet,
                                // query the courier service live; the others read the JSON snapshot
                                // stored in LogisticsInfo, so no outbound call is made for them.
                                if (orderModel.Status == Enum.OrderStatus.WaitForReceiveGoods || string.IsNullOrEmpty(item.LogisticsInfo))
                                {
                                    var mobile = string.Empty;
                                    var orderAddress = orderAddressList.FirstOrDefault(x => x.OrderId == item.OrderId);
                                    if (orderAddress != null && !orderAddress.Mobile.IsNullOrEmpty())
                                    {
                                        // Only the last four characters of the phone are sent,
                                        // e.g. "13800001234" becomes "1234". A phone shorter than
                                        // four characters makes Substring throw, and the outer
                                        // catch then returns an empty list for the whole combined
                                        // order.
                                        mobile = orderAddress.Mobile.Substring(orderAddress.Mobile.Length - 4, 4);
                                    }
                                    GetLogisticRequestDto logisticRequest = new()
                                    {
                                        Number = item.LogisticsNo,
                                        Mobile = mobile
                                    };
                                    // This is one sequential HTTP call per shipped row, so the
                                    // response time grows with the number of parcels.
                                    var logisticInfo = await GetShopOrderLogistic(logisticRequest);
                                    logistics.Logistic = AnalysisLogistic(logisticInfo);
                                    // The tracking is kept, so that the parcel still shows once the order moves on.
                                    if (logisticInfo.success)
                                    {
                                        item.LogisticsInfo = JsonHelper.SerializeObject(logisticInfo);
                                    }
                                }
                                else
                                {
                                    // Parses the stored snapshot. A row with no snapshot, or one
                                    // that deserializes to null, keeps only its tracking number.
                                    if (!string.IsNullOrEmpty(item.LogisticsInfo))
                                    {
                                        var logisticInfo = JsonConvert.DeserializeObject<GetLogisticResponseDto>(item.LogisticsInfo);
                                        if (logisticInfo != null)
                                        {
                                            logistics.Logistic = AnalysisLogistic(logisticInfo);
                                        }
                                    }
                                }
                            }
                            // Entries follow the order of the logistics query, not the order of
                            // the sub-orders.
                            result.Add(logistics);
                        }
                        // Writes the rows back after the loop. This is where a LogisticsInfo
                        // snapshot captured from a live call is meant to be saved.
                        await _orderLogisticsRepository.UpdateManyAsync(logisticsList);
                    }
                }
                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取合单物流信息异常！");
            }
            return response;
        }

        /// <summary>
        /// 解析物流数据
        /// </summary>
        [RemoteService(false)]
        public Dto.Logistic.Logistic AnalysisLogistic(GetLogisticResponseDto logisticInfo)
        {
            // Callers always get a non-null Logistic. It stays empty when the reply has no info,
            // or when parsing throws.
            Dto.Logistic.Logistic response = new();
            try
            {
                // Only the first info element is used, so any later parcels in the same reply are
                // ignored. An empty info list makes the index throw, and the exception is logged
                // and an empty object returned.
                if (logisticInfo.data?.info != null)
                {
                    var info = logisticInfo.data?.info[0];
                    if (info != null)
                    {
                        Dto.Logistic.Logistic logistic = new()
                        {
                            CpCode = info?.cpCode,
                            CpMobile = info?.cpMobile,
                            CpUrl = info?.cpUrl,
                            MailNo = info?.mailNo,
                            TakeTime = info?.takeTime,
                            LogisticsCompanyName = info?.logisticsCompanyName,
                            LogisticsStatus = info?.logisticsStatus,
                            LogisticsStatusDesc = info?.logisticsStatusDesc
                        };
                        // Trace entries are copied only when the list is present and non-empty.
                        // Otherwise LogisticsTraceInfo keeps the value its type gives it.
                        if (info.logisticsTraceDetailList != null && info.logisticsTraceDetailList.Any())
                        {
                            var logisticsTraceList = new List<LogisticsTraceInfo>();
                            foreach (var item in info.logisticsTraceDetailList)
                            {
                                // The raw time from the trace entry is converted with
                                // DateTimeHelper.GetDateTimeMilliseconds before sorting.
                                LogisticsTraceInfo logisticsTraceInfo = new()
                                {
                                    Desc = item.desc,
                                    Time = DateTimeHelper.GetDateTimeMilliseconds(item.time)
                                };
                                logisticsTraceList.Add(logisticsTraceInfo);
                            }
                            // Sorted newest first, so index 0 is the latest tracking event
                            // whatever order the service used.
                            logistic.LogisticsTraceInfo = logisticsTraceList.OrderByDescending(x => x.Time).ToList();
                        }
                        response = logistic;
                    }
                }
            }
            catch (Exception e)
            {
                // A parse failure is logged here and not rethrown, so the order methods still
                // return their tracking numbers.
                _logger.LogError(e, "解析物流数据异常！");
            }
            return response;
        }

        /// <summary>
        /// 获取订单物流信息
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<GetShopOrderLogisticResponseDto> GetAfterSaleOrderLogisticAsync(GetAfterSaleOrderLogisticRequestDto input)
        {
            // Returned unchanged when the after-sales order is not found or an exception occurs.
            GetShopOrderLogisticResponseDto response = new();
            try
            {
                // Owner check: only the current user's own after-sales order is looked up.
                var shopAfterSalesOrder = await _afterSalesOrdersRepository.FindAsync(x => x.Id == input.AfterSaleOrderId && x.CreatorId == CurrentUser.Id);
                if (shopAfterSalesOrder == null)
                {
                    return response;
                }
                GetShopOrderLogisticResponseDto result = new();
                // The record must have a tracking number and be in Invalid or End status. If it
                // does not match, the result has no LogisticsNo and no Logistic.
                var shopAfterSalesOrderRecords = await _afterSalesOrderRecordsRepository.FindAsync(x => x.Id == input.AfterSaleOrderRecordId
                && (x.AfterSaleStatus == Enum.AfterSaleStatus.Invalid || x.AfterSaleStatus == Enum.AfterSaleStatus.End)
                && !string.IsNullOrEmpty(x.LogisticsNo));
                if (shopAfterSalesOrderRecords != null)
                {
                    result.LogisticsNo = shopAfterSalesOrderRecords.LogisticsNo;
                    // The choice between live and stored data depends on the parent after-sales
                    // order's status, not on the record's. A parent in Invalid or End is queried
                    // live, and any other parent uses the record's stored snapshot.
                    if (shopAfterSalesOrder.AfterSaleStatus == Enum.AfterSaleStatus.Invalid || shopAfterSalesOrder.AfterSaleStatus == Enum.AfterSaleStatus.End)
                    {
                        // Same last-four-digit rule as for combined orders, with an empty mobile
                        // when the record has no phone.
                        var mobile = shopAfterSalesOrderRecords.Mobile.IsNullOrEmpty() ? "" : shopAfterSalesOrderRecords.Mobile.Substring(shopAfterSalesOrderRecords.Mobile.Length - 4, 4);
                        GetLogisticRequestDto logisticRequest = new()
                        {
                            Number = shopAfterSalesOrderRecords.LogisticsNo,
                            Mobile = mobile
                        };
                        var logisticInfo = await GetShopOrderLogistic(logisticRequest);
                        result.Logistic = AnalysisLogistic(logisticInfo);
                    }
                    else
                    {
                        // This branch only reads the snapshot. Nothing in this method writes
                        // LogisticsInfo back.
                        if (!string.IsNullOrEmpty(shopAfterSalesOrderRecords.LogisticsInfo))
                        {
                            var logisticInfo = JsonConvert.DeserializeObject<GetLogisticResponseDto>(shopAfterSalesOrderRecords.LogisticsInfo);
                            if (logisticInfo != null)
                            {
                                result.Logistic = AnalysisLogistic(logisticInfo);
                            }
                        }
                    }
                }
                // Reached whenever the owner check passed, even when no record matched, so callers
                // then get an empty DTO.
                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取订单物流信息异常！");
            }
            return response;
        }

        /// <summary>
        /// 获取物流列表
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<PagedResultDto<GetLogisticsPageResponseDto>> GetLogisticsPageAsync(GetLogisticsPageRequestDto input)
        {
            // Empty page, with no items and a zero count, when the site code does not match or the
            // query fails.
            PagedResultDto<GetLogisticsPageResponseDto> response = new();
            try
            {
                // The site lookup only gates the call. The company query below is not filtered by
                // site.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                if (site == null)
                {
                    return response;
                }
                // Converts the page-style input into ABP skip/take values. SkipCount comes from
                // input.GetSkipCount and MaxResultCount from PageSize.
                PagedAndSortedResultRequestDto requestDto = new()
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };
                var query = await _logisticsCompaniesRepository.GetQueryableAsync();
                // The keyword filter applies only when a keyword is given. It matches any company
                // whose name contains the keyword.
                query = query.WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword));
                query = query.OrderBy(x => x.Sort);
                // Counted after filtering and before paging, so TotalCount is the number of
                // matching companies across all pages.
                var count = query.Count();
                // The page is taken in the query and materialized, and only then mapped to DTOs in
                // memory, so the mapping never has to translate into the query.
                var list = query.PageBy(requestDto).ToList().Select(x =>
                {
                    var logistics = ObjectMapper.Map<Site.Common.LogisticsCompanies, GetLogisticsPageResponseDto>(x);
                    return logistics;
                }).ToList();
                PagedResultDto<GetLogisticsPageResponseDto> responseDto = new()
                {
                    Items = list,
                    TotalCount = count
                };
                response = responseDto;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取物流列表异常！");
            }
            return response;
        }
    }
}
