/*
 * Handles invoice requests for a shop user's paid, completed total orders. It can apply for an
 * invoice, compute the invoiceable amount, edit a request or change its status, and list or show
 * requests. Application calls the amount method and accepts only an exact match with the
 * recomputed amount. Each query is scoped to the current user, through the order's CreatorId or
 * the invoice's UserId, so other users' records look like "not found". Every method catches all
 * exceptions, logs them and returns the default response DTO, so callers cannot tell a rejected
 * request from a failure.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using QuaviNia.XTime.Shop.Enum;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Order.Manager;
using Microsoft.AspNetCore.Authorization;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopTotalOrderInvoice;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;
using Volo.Abp.Application.Services;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// 开票服务
    /// </summary>
    [Authorize]
    public class ShopTotalOrderInvoicesAppService : ApplicationService, IShopTotalOrderInvoicesAppService
    {
        /// <summary>
        /// 总订单发票仓库
        /// </summary>
        private readonly ITotalOrderInvoicesRepository _totalOrderInvoicesRepository;
        /// <summary>
        /// 日志
        /// </summary>
        private readonly ILogger<ShopTotalOrderInvoicesAppService> _logger;
        /// <summary>
        /// 总订单仓库
        /// </summary>
        private readonly ITotalOrdersRepository _totalOrdersRepository;
        /// <summary>
        /// 售后订单仓库
        /// </summary>
        private readonly IAfterSalesOrdersRepository _afterSalesOrdersRepository;
        /// <summary>
        /// 总订单发票管理器
        /// </summary>
        private readonly TotalOrderInvoicesManager _totalOrderInvoicesManager;
        /// <summary>
        /// 站点仓库
        /// </summary>
        private readonly Site.Site.ISitesRepository _sitesRepository;
        /// <summary>
        /// 渠道仓库
        /// </summary>
        private readonly Site.Site.IChannelsRepository _channelRepository;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="totalOrderInvoicesRepository">总订单发票仓库</param>
        /// <param name="logger">日志</param>
        /// <param name="totalOrdersRepository">总订单仓库</param>
        /// <param name="afterSalesOrdersRepository">售后订单仓库</param>
        /// <param name="totalOrderInvoicesManager">总订单发票管理器</param>
        /// <param name="sitesRepository">站点仓库</param>
        /// <param name="channelRepository">渠道仓库</param>
        public ShopTotalOrderInvoicesAppService(
            ITotalOrderInvoicesRepository totalOrderInvoicesRepository,
            ILogger<ShopTotalOrderInvoicesAppService> logger,
            ITotalOrdersRepository totalOrdersRepository,
            IAfterSalesOrdersRepository afterSalesOrdersRepository,
            TotalOrderInvoicesManager totalOrderInvoicesManager,
            Site.Site.ISitesRepository sitesRepository,
            Site.Site.IChannelsRepository channelRepository)
        {
            _totalOrderInvoicesRepository = totalOrderInvoicesRepository;
            _logger = logger;
            _totalOrdersRepository = totalOrdersRepository;
            _afterSalesOrdersRepository = afterSalesOrdersRepository;
            _totalOrderInvoicesManager = totalOrderInvoicesManager;
            _sitesRepository = sitesRepository;
            _channelRepository = channelRepository;
        }

        /// <summary>
        /// 商城发票申请
        /// </summary>
        /// <param name="input">请求参数</param>
        /// <returns>响应结果</returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<ShopTotalOrderInvoiceResponseDto> ShopTotalOrderInvoiceAsync(ShopTotalOrderInvoiceRequestDto input)
        {
            // The default DTO, with Result unset, is the reply for every refusal below and for any
            // exception.
            var response = new ShopTotalOrderInvoiceResponseDto();

            try
            {
                // Filtering on CreatorId is the ownership check: an order id belonging to someone
                // else behaves exactly like a missing order.
                var shopTotalOrder = await _totalOrdersRepository
                    .FindAsync(x => x.Id == input.TotalOrderId
                        && x.CreatorId == CurrentUser.Id);

                if (shopTotalOrder is null)
                {
                    return response;
                }

                // An invoice can be requested only once the order is both paid and completed;
                // either condition alone is refused.
                if (shopTotalOrder.PaymentStatus != PaymentStatus.Paid)
                {
                    return response;
                }

                if (shopTotalOrder.Status != OrderStatus.Completed)
                {
                    return response;
                }

                // At most one live request per order: any existing request for this user and order
                // that is not Rejected blocks a new one. A rejected request leaves the order open
                // for a fresh application.
                var shopTotalOrderInvoices = (await _totalOrderInvoicesRepository.GetQueryableAsync())
                    .FirstOrDefault(x => x.UserId == CurrentUser.Id
                    && x.TotalOrderId == shopTotalOrder.Id && x.InvoiceStatus != XTime.Common.Enum.Invoice.InvoiceStatus.Rejected);

                if (shopTotalOrderInvoices is not null)
                {
                    return response;
                }

                var shopTotalOrderInvoiceAmount = new ShopTotalOrderInvoiceAmountRequestDto()
                { TotalOrderId = shopTotalOrder.Id };
                // The amount is recomputed on the server rather than trusted from input. This
                // repeats the order lookup and the paid and completed checks, then subtracts
                // counted after-sale refunds.
                var checkInvoiceAmount = await ShopTotalOrderInvoiceAmountAsync(shopTotalOrderInvoiceAmount).ConfigureAwait(false);
                if (checkInvoiceAmount is null)
                {
                    return response;
                }

                // The client's amount must equal the recomputed one exactly. For example, if the
                // order paid 100 and a counted refund of 30 exists, only 70 is accepted.
                if (checkInvoiceAmount?.InvoiceAmount != input.InvoiceAmount)
                {
                    return response;
                }

                // The new request starts as Processing and records both the order's TotalPayMoney
                // and the approved invoice amount. CurrentUser.Id!.Value throws if there is no
                // user id, and that exception is caught and logged below.
                var newShopTotalOrderInvoices = await _totalOrderInvoicesManager.CreateAsync(
                                    input.SiteCode,
                                    input.ChannelCode,
                                    shopTotalOrder.Id,
                                    shopTotalOrder.TotalNo,
                                    shopTotalOrder.TotalPayMoney,
                                    input.InvoiceAmount,
                                    XTime.Common.Enum.Invoice.InvoiceStatus.Processing,
                                    input.InvoiceType,
                                    input.TaxInvoiceType,
                                    input.InvoiceTitleType,
                                    input.Title,
                                    input.TaxpayerNo,
                                    input.OpeningBank,
                                    input.BankAccount,
                                    input.CompanyAddress,
                                    input.CompanyMoblie,
                                    input.Remark,
                                    input.Email,
                                    CurrentUser.Id!.Value,
                                    CurrentUser.Name);

                // The entity returned by the manager is persisted here; Result is set to true only
                // after this insert completes.
                await _totalOrderInvoicesRepository.InsertAsync(newShopTotalOrderInvoices);

                response = new ShopTotalOrderInvoiceResponseDto { Result = true };
            }
            catch (Exception e)
            {
                // Any exception, including one from the insert, ends with the default response, so
                // the caller sees a plain refusal.
                _logger.LogError(e, "申请开票异常！");
            }

            return response;
        }

        /// <summary>
        /// 商城发票金额
        /// </summary>
        /// <param name="input">请求参数</param>
        /// <returns>响应结果</returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<ShopTotalOrderInvoiceAmountResponseDto> ShopTotalOrderInvoiceAmountAsync(ShopTotalOrderInvoiceAmountRequestDto input)
        {
            // On any refusal, an exception or a zero result, the empty DTO comes back without
            // InvoiceAmount set.
            var response = new ShopTotalOrderInvoiceAmountResponseDto();

            try
            {
                // Uses the same ownership, payment and completion checks as the application path,
                // so both agree on which orders qualify.
                var shopTotalOrder = await _totalOrdersRepository
                    .FindAsync(x => x.Id == input.TotalOrderId
                        && x.CreatorId == CurrentUser.Id);

                if (shopTotalOrder is null)
                {
                    return response;
                }

                if (shopTotalOrder.PaymentStatus != PaymentStatus.Paid)
                {
                    return response;
                }

                if (shopTotalOrder.Status != OrderStatus.Completed)
                {
                    return response;
                }

                // Starts from the full paid amount and reduces it by qualifying after-sale
                // refunds.
                var invoiceAmount = shopTotalOrder.TotalPayMoney;

                // Deferred query: Any() and the foreach below each run it against the repository.
                var shopAfterSalesOrders = (await _afterSalesOrdersRepository.GetQueryableAsync())
                    .Where(x => x.TotalOrderId == shopTotalOrder.Id);

                if (shopAfterSalesOrders.Any())
                {
                    foreach (var item in shopAfterSalesOrders)
                    {
                        // Applied and Revoked after-sales are ignored, since they are not yet
                        // decided or were withdrawn. Among the rest, no-reason refunds and refused
                        // ones are also skipped, so only the remaining types and statuses reduce
                        // the amount.
                        if (item.AfterSaleStatus != AfterSaleStatus.Applied
                            && item.AfterSaleStatus != AfterSaleStatus.Revoked)
                        {
                            if (item.AfterSaleType == AfterSaleType.NoReasonRefund || item.AfterSaleStatus == AfterSaleStatus.Refused)
                            {
                                continue;
                            }

                            // Example: paid 100, with two counted after-sales refunding 60 and 50,
                            // gives 100 - 60 - 50 = -10 before the clamp.
                            invoiceAmount -= item.RefundMoney;
                        }
                    }

                    // Refunds can exceed the paid amount; the clamp turns the -10 above into 0.
                    // The clamp applies only when after-sales exist.
                    invoiceAmount = invoiceAmount < 0 ? 0 : invoiceAmount;
                }

                // A zero amount, whether from the clamp or a zero-paid order, means nothing can be
                // invoiced, so the empty DTO is returned.
                if (invoiceAmount == 0)
                {
                    return response;
                }

                response = new ShopTotalOrderInvoiceAmountResponseDto { InvoiceAmount = invoiceAmount };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "开票金额异常！");
            }

            return response;
        }

        /// <summary>
        /// 商城发票修改
        /// </summary>
        /// <param name="id">开票ID</param>
        /// <param name="input">请求参数</param>
        /// <returns>响应结果</returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<UpdateShopTotalOrderInvoiceResponseDto> UpdateShopTotalOrderInvoiceAsync(Guid id, UpdateShopTotalOrderInvoiceRequestDto input)
        {
            var response = new UpdateShopTotalOrderInvoiceResponseDto();

            try
            {
                // The lookup is limited to the current user's own requests by UserId.
                var shopTotalOrderInvoices = await _totalOrderInvoicesRepository
                    .FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id);

                if (shopTotalOrderInvoices is null)
                {
                    return response;
                }

                // Only Processing or Rejected requests may be edited; requests in any other status
                // are refused.
                if (shopTotalOrderInvoices.InvoiceStatus != XTime.Common.Enum.Invoice.InvoiceStatus.Processing
                    && shopTotalOrderInvoices.InvoiceStatus != XTime.Common.Enum.Invoice.InvoiceStatus.Rejected)
                {
                    return response;
                }

                // Only title, tax, bank, contact, remark and email fields change; status, amounts
                // and the linked order stay as they were.
                await _totalOrderInvoicesManager.UpdateAsync(shopTotalOrderInvoices,
                                    input.InvoiceTitleType,
                                    input.Title,
                                    input.TaxpayerNo,
                                    input.OpeningBank,
                                    input.BankAccount,
                                    input.CompanyAddress,
                                    input.CompanyMoblie,
                                    input.Remark,
                                    input.Email);

                // The changes the manager made on the tracked entity are saved here.
                await _totalOrderInvoicesRepository.UpdateAsync(shopTotalOrderInvoices);

                response = new UpdateShopTotalOrderInvoiceResponseDto { Result = true };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "修改开票记录异常！");
            }

            return response;
        }

        /// <summary>
        /// 商城发票修改开票状态
        /// </summary>
        /// <param name="id">开票ID</param>
        /// <param name="input">请求参数</param>
        /// <returns>响应结果</returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<UpdateShopTotalOrderInvoiceStatusResponseDto> UpdateShopTotalOrderInvoiceStatusAsync(Guid id, UpdateShopTotalOrderInvoiceStatusRequestDto input)
        {
            var response = new UpdateShopTotalOrderInvoiceStatusResponseDto();

            try
            {
                // Scoped to the current user's requests, as in the edit path.
                var shopTotalOrderInvoices = await _totalOrderInvoicesRepository
                    .FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id);

                if (shopTotalOrderInvoices is null)
                {
                    return response;
                }

                // Setting the status it already has changes nothing, yet still reports Result
                // true.
                if (shopTotalOrderInvoices.InvoiceStatus != input.InvoiceStatus)
                {
                    // Processing and Rejected are the only target statuses accepted through this
                    // method.
                    if (input.InvoiceStatus != XTime.Common.Enum.Invoice.InvoiceStatus.Processing
                                        && input.InvoiceStatus != XTime.Common.Enum.Invoice.InvoiceStatus.Rejected)
                    {
                        return response;
                    }

                    // A rejected request can only be reopened while no other live request exists
                    // for the same order.
                    if (shopTotalOrderInvoices.InvoiceStatus == XTime.Common.Enum.Invoice.InvoiceStatus.Rejected
                        && input.InvoiceStatus == XTime.Common.Enum.Invoice.InvoiceStatus.Processing)
                    {
                        // This check mirrors the application rule of one live request per order.
                        // The request being reopened is excluded by Id, so only other non-rejected
                        // requests for the same order block the move back to Processing.
                        var hasOtherLiveInvoice = (await _totalOrderInvoicesRepository.GetQueryableAsync())
                            .Any(x => x.Id != shopTotalOrderInvoices.Id
                                && x.TotalOrderId == shopTotalOrderInvoices.TotalOrderId
                                && x.InvoiceStatus != XTime.Common.Enum.Invoice.InvoiceStatus.Rejected);
                        if (hasOtherLiveInvoice)
                        {
                            return response;
                        }
                    }

                    // The manager applies the new status to the entity, and the repository update
                    // that follows persists it.
                    await _totalOrderInvoicesManager.UpdateInvoiceStatus(shopTotalOrderInvoices, input.InvoiceStatus);

                    await _totalOrderInvoicesRepository.UpdateAsync(shopTotalOrderInvoices);
                }

                response = new UpdateShopTotalOrderInvoiceStatusResponseDto { Result = true };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "修改开票状态异常！");
            }

            return response;
        }

        /// <summary>
        /// 商城发票分页
        /// </summary>
        /// <param name="input">请求参数</param>
        /// <returns>响应结果</returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<PagedResultDto<ShopTotalOrderInvoicePageResponseDto>> ShopTotalOrderInvoicePageAsync(ShopTotalOrderInvoicePageRequestDto input)
        {
            var response = new PagedResultDto<ShopTotalOrderInvoicePageResponseDto>();

            try
            {

                // Both the site and the channel codes must resolve to existing records, or an
                // empty page is returned.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                if (site is null)
                {
                    return response;
                }

                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode);
                if (channel is null)
                {
                    return response;
                }

                // Converts the caller's page size and skip count into the form PageBy expects.
                var requestDto = new PagedAndSortedResultRequestDto
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };

                var query = await _totalOrderInvoicesRepository.GetQueryableAsync();

                // Rows are limited to the given channel and site and to the current user.
                query = query.Where(x => x.ChannelCode == input.ChannelCode
                    && x.SiteCode == input.SiteCode
                    && x.UserId == CurrentUser.Id);

                // The count is taken on the filtered query before paging, so TotalCount is the
                // full number of matches rather than the page length.
                var count = query.Count();

                // Newest requests come first by CreateTime. The first ToList ends the database
                // query, so mapping to DTOs happens in memory on just one page.
                var list = query.OrderByDescending(x => x.CreateTime)
                    .PageBy(requestDto)
                    .ToList()
                    .Select(x => ObjectMapper.Map<TotalOrderInvoices, ShopTotalOrderInvoicePageResponseDto>(x))
                    .ToList();

                response = new PagedResultDto<ShopTotalOrderInvoicePageResponseDto>
                {
                    Items = list,
                    TotalCount = count
                };

            }
            catch (Exception e)
            {
                // On failure the caller gets an empty page rather than an error.
                _logger.LogError(e, "获取开票列表异常！");
            }

            return response;
        }

        /// <summary>
        /// 商城发票详情
        /// </summary>
        /// <param name="id">开票ID</param>
        /// <returns>响应结果</returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<ShopTotalOrderInvoiceInfoResponseDto> ShopTotalOrderInvoiceInfoAsync(Guid id)
        {
            var response = new ShopTotalOrderInvoiceInfoResponseDto();

            try
            {
                // Scoped by UserId, so another user's id yields the empty DTO instead of their
                // data.
                var shopTotalOrderInvoices = await _totalOrderInvoicesRepository
                    .FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id);

                if (shopTotalOrderInvoices is null)
                {
                    return response;
                }

                // The whole entity is mapped to the detail DTO; nothing is filtered or computed
                // here.
                response = ObjectMapper.Map<TotalOrderInvoices, ShopTotalOrderInvoiceInfoResponseDto>(shopTotalOrderInvoices);
            }
            catch (Exception e)
            {
                // As in every method here, the exception is logged and the default, empty DTO is
                // returned.
                _logger.LogError(e, "获取开票详情异常！");
            }

            return response;
        }
    }
}
