/*
 * Admin operations on total-order invoice requests: a filtered, paged list for one site and
 * channel, the details of one request, and a change to one request's invoice status. Each method
 * starts from a default response object. It returns that object unchanged when a lookup finds
 * nothing, when the input is rejected, or when an exception is caught and logged, so callers never
 * receive an exception from these methods. A status change goes through TotalOrderInvoicesManager
 * before the repository update, and all three methods run inside a unit of work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Enum.Invoice;
using QuaviNia.XTime.Shop.Order.Dto.Admin;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// 总订单发票
    /// </summary>
    [Authorize]
    public class ShopTotalOrderInvoicesAdminAppService : ApplicationService, IShopTotalOrderInvoicesAdminAppService
    {
        /// <summary>
        /// The site and channel repositories are used only to confirm that the requested codes
        /// exist before the invoice query runs.
        /// </summary>
        private readonly ISitesRepository _sitesRepository;
        private readonly ILogger<ShopTotalOrderInvoicesAdminAppService> _logger;
        private readonly IChannelsRepository _channelRepository;
        private readonly ITotalOrderInvoicesRepository _totalOrderInvoicesRepository;
        private readonly TotalOrderInvoicesManager _totalOrderInvoicesManager;

        public ShopTotalOrderInvoicesAdminAppService(ISitesRepository sitesRepository, ILogger<ShopTotalOrderInvoicesAdminAppService> logger, IChannelsRepository channelRepository, ITotalOrderInvoicesRepository totalOrderInvoicesRepository, TotalOrderInvoicesManager totalOrderInvoicesManager)
        {
            _sitesRepository = sitesRepository;
            _logger = logger;
            _channelRepository = channelRepository;
            _totalOrderInvoicesRepository = totalOrderInvoicesRepository;
            _totalOrderInvoicesManager = totalOrderInvoicesManager;
        }


        /// <summary>
        /// 分页获取申请开票列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<PagedResultDto<ShopTotalOrderInvoicePageResponseDto>> ShopTotalOrderInvoicePageAsync(ShopTotalOrderInvoicePageRequestDto input)
        {
            // This empty page is what callers get when the site or channel is unknown or when the
            // query throws.
            PagedResultDto<ShopTotalOrderInvoicePageResponseDto> response = new PagedResultDto<ShopTotalOrderInvoicePageResponseDto>();

            try
            {
                // The loaded site and channel are not used further; the query below filters on the
                // input codes themselves.
                Sites? site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
                if (site is null)
                {
                    return response;
                }

                Channels? channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
                if (channel is null)
                {
                    return response;
                }


                // PageBy applies this skip and take after ordering, so the paging is only stable
                // because of the descending CreateTime sort.
                PagedAndSortedResultRequestDto request = new()
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount(),
                };

                // The filters below are combined on the same queryable. The time range applies
                // only when both StartTime and EndTime are set, so a single bound is ignored, and
                // both bounds are inclusive.
                IQueryable<TotalOrderInvoices> queryable = await _totalOrderInvoicesRepository.GetQueryableAsync().ConfigureAwait(false);

                //按照项目渠道获取
                queryable = queryable.Where(x => x.ChannelCode == input.ChannelCode && x.SiteCode == input.SiteCode);
                //单号或用户名模糊查询
                queryable = queryable.WhereIf(!input.Keyword.IsNullOrWhiteSpace(), x => x.TotalNo.Contains(input.Keyword) || x.UserName.Contains(input.Keyword));
                //根据开票时间
                queryable = queryable.WhereIf(input.StartTime.HasValue && input.EndTime.HasValue, x => x.CreateTime >= input.StartTime && x.CreateTime <= input.EndTime);
                //开票状态
                queryable = queryable.WhereIf(input.InvoiceStatus.HasValue, x => x.InvoiceStatus == input.InvoiceStatus);
                // The count is taken after filtering but before paging, so TotalCount is the size
                // of the whole filtered set, not of the returned page.
                var count = queryable.Count();
                // ToList runs before Select, so the object mapping happens in memory on the page's
                // entities and not inside the database query.
                var collection = queryable
                    .OrderByDescending(x => x.CreateTime)
                    .PageBy(request)
                    .ToList()
                    .Select(x => ObjectMapper.Map<TotalOrderInvoices, ShopTotalOrderInvoicePageResponseDto>(x))
                    .ToList();

                response = new PagedResultDto<ShopTotalOrderInvoicePageResponseDto>
                {
                    Items = collection,
                    TotalCount = count
                };
            }
            catch (Exception e)
            {
                // The response is only replaced after both the count and the page succeed, so a
                // failure returns the initial empty page.
                _logger.LogError(e, "分页获取申请开票列表异常！");
            }

            return response;
        }

        /// <summary>
        /// 获取申请开票详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<ShopTotalOrderInvoiceResponseDto> ShopTotalOrderInvoiceAsync(Guid id)
        {
            // An unknown id and a failure both produce this default DTO instead of null.
            ShopTotalOrderInvoiceResponseDto response = new ShopTotalOrderInvoiceResponseDto();

            try
            {
                var shopTotalOrderInvoices = await _totalOrderInvoicesRepository.FindAsync(x=>x.Id==id).ConfigureAwait(false);
                if (shopTotalOrderInvoices==null)
                {
                    return response;
                }

                response = ObjectMapper.Map<TotalOrderInvoices, ShopTotalOrderInvoiceResponseDto>(shopTotalOrderInvoices);

            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取申请开票详情异常！");
            }

            return response;
        }

        /// <summary>
        /// 修改申请开票状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<ShopTotalOrderInvoiceStatusResponseDto> ShopTotalOrderInvoiceStatusAsync(Guid id, ShopTotalOrderInvoiceStatusRequestDto input)
        {
            // Result is set to true only at the end of the success path; every early return and
            // every caught exception keeps this default.
            ShopTotalOrderInvoiceStatusResponseDto response = new ShopTotalOrderInvoiceStatusResponseDto();

            try
            {
                var shopTotalOrderInvoices = await _totalOrderInvoicesRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
                if (shopTotalOrderInvoices == null)
                {
                    return response;
                }

                // NotApply and Success cannot be set through this method; such requests return the
                // default response without touching the record.
                if (input.InvoiceStatus==InvoiceStatus.NotApply || input.InvoiceStatus == InvoiceStatus.Success)
                {
                    return response;
                }

                // Requesting the status the record already has skips the update but still reports
                // success.
                if (shopTotalOrderInvoices.InvoiceStatus != input.InvoiceStatus)
                {
                    // The manager receives the entity and the new status first. With autoSave
                    // false, the repository update is persisted when the unit of work completes
                    // rather than immediately.
                    await _totalOrderInvoicesManager.UpdateInvoiceStatus(shopTotalOrderInvoices, input.InvoiceStatus).ConfigureAwait(false);
                    await _totalOrderInvoicesRepository.UpdateAsync(shopTotalOrderInvoices, autoSave: false).ConfigureAwait(false);
                }

                response = new ShopTotalOrderInvoiceStatusResponseDto
                {
                    Result = true
                };

            }
            catch (Exception e)
            {
                // Exceptions from the manager or the repository are logged here, and the response
                // keeps its default Result.
                _logger.LogError(e, "修改申请开票状态异常！");
            }

            return response;
        }
    }
}
