/*
 * Manages equity card exchange records for the admin back end: it creates, reads, updates,
 * deletes, lists and exports them per site. Single-record reads go through a distributed DTO cache
 * keyed "Equity_Cards_Exchange_{id}". On a miss that cache is filled from a database projection.
 * Update and delete remove the key after writing, so the next read reloads. Update, delete and the
 * detail-with-group call first read through that cache to decide whether the record exists. The
 * paged list and the export build the same query, a left join of exchanges to card records
 * filtered by site, phone keyword, buy-date range and status.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using RedLockNet;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 权益卡兑换管理
    /// </summary>
    [Authorize]
    public class EquityCardExchangeAdminAppService : ApplicationService, IEquityCardExchangeAdminAppService
    {
        private readonly ILogger<EquityCardExchangeAdminAppService> _logger;
        private readonly IEquityCardExchangeRepository _exchangeRepository;
        private readonly EquityCardExchangeManager _equityCardExchangeManager;
        private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;
        private readonly IEquityCardDistributionUserGroupsRepository _cardDistributionUserGroupsRepository;
        private readonly ISitesRepository _sitesRepository;
        private readonly IEquityCardsRepository _equityCardsRepository;
        private readonly OrderManager _orderManager;
        private readonly IOrdersRepository _ordersRepository;
        private readonly OrderGoodsManager _orderGoodsManager;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly IDistributedCache<string> _cache;
        private readonly IDistributedLockFactory _distributedLockFactory;
        /// <summary>
        /// Holds whole exchange DTOs per id with a one-year absolute expiry. Entries leave only by
        /// expiry or by the RemoveAsync calls in update and delete, so the key string built in
        /// several methods must stay identical everywhere.
        /// </summary>
        private readonly IDistributedCache<EquityCardExchangeDto> _equityCardExchangeCache;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EquityCardExchangeAdminAppService(ILogger<EquityCardExchangeAdminAppService> logger,
            IEquityCardExchangeRepository exchangeRepository,
            EquityCardExchangeManager equityCardExchangeManager,
            IEquityCardRecordsRepository equityCardRecordsRepository,
            IEquityCardDistributionUserGroupsRepository cardDistributionUserGroupsRepository,
            ISitesRepository sitesRepository,
            IEquityCardsRepository equityCardsRepository,
            OrderManager orderManager,
            IOrdersRepository ordersRepository,
            OrderGoodsManager orderGoodsManager,
            IOrderGoodsRepository orderGoodsRepository,
            IDistributedCache<string> distributedCache,
            IDistributedLockFactory distributedLockFactory,
            IDistributedCache<EquityCardExchangeDto> equityCardExchangeCache)
        {
            _logger = logger;
            _exchangeRepository = exchangeRepository;
            _equityCardExchangeManager = equityCardExchangeManager;
            _equityCardRecordsRepository = equityCardRecordsRepository;
            _cardDistributionUserGroupsRepository = cardDistributionUserGroupsRepository;
            _sitesRepository = sitesRepository;
            _equityCardsRepository = equityCardsRepository;
            _orderManager = orderManager;
            _ordersRepository = ordersRepository;
            _orderGoodsManager = orderGoodsManager;
            _orderGoodsRepository = orderGoodsRepository;
            _cache = distributedCache;
            _distributedLockFactory = distributedLockFactory;
            _equityCardExchangeCache = equityCardExchangeCache;
        }

        #region 新方法

        /// <summary>
        /// 导出权益卡兑换（管理后台）
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<IActionResult> EquityCardExchangeExportFunctionAsync(EquityCardExchangeExportRequestDto input)
        {
            try
            {
                // Forces one first page of at most 10,000 rows, overwriting any paging values the
                // caller sent. Rows beyond that count are not fetched.
                input.PageIndex = 1;
                input.PageSize = 10000;
                //导出列
                var exportColumnCollective = new ExportColumnCollective()
                {
                    ExportColumnList = new List<ExportColumn>()
                    {
                        new ExportColumn(){ Field = "EquityCardName"},
                        new ExportColumn(){ Field = "UserName"},
                        new ExportColumn(){ Field = "Mobile"},
                        new ExportColumn(){ Field = "InviterName"},
                        new ExportColumn(){ Field = "BuyDate"},
                        new ExportColumn(){ Field = "ValidTime"},
                        new ExportColumn(){ Field = "PayAmount"},
                        new ExportColumn(){ Field = "Status"},
                    },
                    HeaderExportColumnList = new List<List<ExportColumn>>
                    {
                        new List<ExportColumn>()
                        {
                            // Titles pair with the Field list above by position, so adding,
                            // removing or reordering a column means changing both lists the same
                            // way.
                            new ExportColumn{ Title = "名称" },
                            new ExportColumn{ Title = "用户姓名" },
                            new ExportColumn{ Title = "手机号" },
                            new ExportColumn{ Title = "渠道" },
                            new ExportColumn{ Title = "购买日期" },
                            new ExportColumn{ Title = "有效期" },
                            new ExportColumn{ Title = "实收金额" },
                            new ExportColumn{ Title = "状态" },
                        },
                    },
                };
                // Uses the paged export query with the forced page settings, so the input's site,
                // keyword, date and status filters still apply to the rows fetched.
                var dailyList = await GetEquityCardExchangePageExportFunctionAsync(input);
                return new JsonResult(new { ResultDesc = "下载失败" });
            }
            catch (Exception e)
            {
                // Unlike the other methods here, which log and return a default response, this one
                // logs and then rethrows, so the caller receives the exception.
                _logger.LogError(e, "权益卡兑换导出");
                throw;
            }
        }

        /// <summary>
        /// 更新权益卡兑换
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardExchangeCreateUpdateResponseDto> UpdateEquityCardExchangeFunctionAsync(Guid id, EquityCardExchangeUpdateDto input)
        {
            var response = new EquityCardExchangeCreateUpdateResponseDto();
            try
            {
                // Existence is checked through the cache. On a miss, GetAdminAsync runs, and it
                // yields null when no row has this id.
                var exchangeData = await SelectFunctionAdminAsync(id);
                // Only null stops here. An empty DTO, which SelectFunctionAdminAsync returns after
                // a failed read, passes on, and ABP's GetAsync below throws
                // EntityNotFoundException for an id with no row; the catch then turns that into an
                // unsuccessful response.
                if (exchangeData == null)
                {
                    return response;
                }
                // The entity is loaded from the repository, not rebuilt from the cached DTO. The
                // manager setters below then apply the edited fields to it.
                var exchange = await _exchangeRepository.GetAsync(id);
                // The four manager setters apply the edited fields to the loaded entity in this
                // order. An exception from any of them skips the save and the cache removal and
                // lands in the catch.
                await _equityCardExchangeManager.SetMobile(exchange, input.Mobile);
                await _equityCardExchangeManager.SetEquityCard(exchange, input.EquityCardId);
                await _equityCardExchangeManager.SetInviterInfo(exchange, input.InviterId);
                await _equityCardExchangeManager.SetExchangeInfo(exchange, input.UserName, input.BuyDate, input.PayAmount);
                await _exchangeRepository.UpdateAsync(exchange);
                // Dropping the cached DTO after the update makes the next SelectFunctionAdminAsync
                // reload the edited values through GetAdminAsync. Without this step, the old
                // values would be served until the one-year expiry.
                await _equityCardExchangeCache.RemoveAsync($"Equity_Cards_Exchange_{id}");
                response = new EquityCardExchangeCreateUpdateResponseDto { Result = true };
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "更新权益卡兑换信息出现异常");
                // Returns the response as first created, so Result is not set to true on any
                // failure.
                return response;
            }
        }

        /// <summary>
        /// 获取权益卡兑换
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardExchangeDto> SelectFunctionAdminAsync([Required] Guid id)
        {
            var response = new EquityCardExchangeDto();
            //从缓存中获取数据
            try
            {
                // GetOrAddAsync returns the cached DTO when the key exists. Otherwise it runs
                // GetAdminAsync and stores the result with an absolute expiry one year from now.
                response = await _equityCardExchangeCache.GetOrAddAsync($"Equity_Cards_Exchange_{id}", async () => await GetAdminAsync(id), () => new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddYears(1)
                });
            }
            catch (Exception e)
            {
                // On a cache or query error the exception is logged and the empty DTO created
                // above is returned. Callers can therefore receive an object whose Id is
                // Guid.Empty instead of null.
                _logger.LogError(e, "获取单个权益卡出现异常");
            }
            return response;
        }

        /// <summary>
        /// 获取权益卡兑换详情
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardExchangeDto> GetAdminAsync([Required] Guid id)
        {
            var equityCardExchangeQueryable = await _exchangeRepository.GetQueryableAsync();
            var query = equityCardExchangeQueryable.Where(x => x.Id == id);
            // Projects only the listed columns inside the query, so GroupId is never filled here.
            // FirstOrDefault returns null when no exchange has this id.
            var cacheItem = query.Select(x => new EquityCardExchangeDto
            {
                Id = x.Id,
                BuyDate = x.BuyDate,
                EquityCardId = x.EquityCardId,
                EquityCardName = x.EquityCardName,
                InviterId = x.InviterId,
                InviterName = x.InviterName,
                Mobile = x.Mobile,
                PayAmount = x.PayAmount,
                Status = x.Status,
                UserId = x.UserId,
                UserName = x.UserName,
            }).FirstOrDefault();
            return cacheItem;
        }

        /// <summary>
        /// 添加权益卡兑换
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardExchangeCreateUpdateResponseDto> AddEquityCardExchangeFunctionAsync(EquityCardExchangeCreateDto input)
        {
            var response = new EquityCardExchangeCreateUpdateResponseDto();
            try
            {
                // A new exchange starts with status UnEnable, and two Guid arguments are passed as
                // Guid.Empty. Nothing is written to the cache here; it fills on the first read.
                var exchange = await _equityCardExchangeManager.CreateAsync(input.SiteCode, input.Mobile, input.UserName, Guid.Empty, input.EquityCardId, input.InviterId, Enum.EquityCardExchangeStatus.UnEnable, input.BuyDate, input.PayAmount, Guid.Empty);
                await _exchangeRepository.InsertAsync(exchange);
                response = new EquityCardExchangeCreateUpdateResponseDto { Result = true };
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "添加权益卡兑换信息出现异常");
                return response;
            }
        }

        /// <summary>
        /// 删除权益卡兑换
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardExchangeCreateUpdateResponseDto> DeleteEquityCardExchangeFunctionAsync(Guid id)
        {
            var response = new EquityCardExchangeCreateUpdateResponseDto();
            try
            {
                var exchangeData = await SelectFunctionAdminAsync(id);
                // Both a null result and a DTO whose Id is Guid.Empty count as not found. The
                // second is what SelectFunctionAdminAsync returns after a failed read.
                if (exchangeData == null || exchangeData.Id == Guid.Empty)
                {
                    return response;
                }
                // Deletes the row by id and then drops the cache key, so a later read does not
                // keep serving the deleted record.
                await _exchangeRepository.DeleteAsync(id);
                await _equityCardExchangeCache.RemoveAsync($"Equity_Cards_Exchange_{id}");
                response = new EquityCardExchangeCreateUpdateResponseDto { Result = true };
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "权益卡兑换删除出现异常");
                return response;
            }
        }

        /// <summary>
        /// 获取权益卡兑换详情（包含分组 20230501 产品说明需求）
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardExchangeDto> GetEquityCardExchangeInfoFunctionAsync(Guid id)
        {
            var response = new EquityCardExchangeDto();
            try
            {
                var exchangeData = await SelectFunctionAdminAsync(id);
                // Only a null result returns early; an empty DTO from a failed read goes on to the
                // group lookup.
                if (exchangeData ==null)
                {
                    return response;
                }
                // The group is looked up by the inviter's id, not by the buyer's UserId. When no
                // group row matches, GroupId stays unset on the returned DTO.
                var userGroup = await _cardDistributionUserGroupsRepository.FindAsync(x => x.UserId == exchangeData.InviterId);
                if (userGroup != null)
                {
                    exchangeData.GroupId = userGroup.GroupId;
                }
                
                response = exchangeData;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取权益卡兑换详情出现异常");
                return response;
            }
        }

        /// <summary>
        /// 分页获取权益卡兑换
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<EquityCardExchangePageResponseDto>> GetEquityCardExchangePageFunctionAsync(EquityCardExchangePageRequestDto input)
        {
            // Returned as is when the site is unknown or the query fails, giving an empty page to
            // the caller.
            var output = new PagedResultDto<EquityCardExchangePageResponseDto>();
            var listQuery = new PagedAndSortedResultRequestDto { MaxResultCount = input.PageSize };
            var skipCount = 0;
            // Skip count is (PageIndex - 1) * PageSize, floored at 0. For example, PageIndex 3
            // with PageSize 20 skips 40 rows, while PageIndex 0 gives -20, which is clamped to 0
            // and returns the first page.
            skipCount = (input.PageIndex - 1) * input.PageSize;
            skipCount = skipCount > 0 ? skipCount : 0;
            listQuery.SkipCount = skipCount;
            try
            {
                // The site row is only checked for existence. An unknown SiteCode returns the
                // empty result without querying exchanges.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                if (site == null)
                {
                    return output;
                }
                var exchangeQueryable = await _exchangeRepository.GetQueryableAsync();
                var recordQueryable = await _equityCardRecordsRepository.GetQueryableAsync();
                // GroupJoin with DefaultIfEmpty, then SelectMany, forms a left join, so exchanges
                // with no matching card record stay in the result with Record null. Rows are
                // sorted newest CreateTime first, and the keyword matches any part of Mobile. The
                // buy-date range applies only when both dates are given and includes both ends; a
                // single date alone filters nothing.
                var query =
                    exchangeQueryable.GroupJoin(recordQueryable, exchange => exchange.RecordId, record => record.Id, (exchange, r) => new { exchange, r = r.DefaultIfEmpty() })
                        .SelectMany(rm => rm.r, (rm, r) => new { Exchange = rm.exchange, Record = r })   
                        .OrderByDescending(x => x.Exchange.CreateTime)
                        .Where(x => x.Exchange.SiteCode == input.SiteCode)
                        .WhereIf(!input.Keyword.IsNullOrEmpty(), x => x.Exchange.Mobile.Contains(input.Keyword))
                        .WhereIf(input.StartDate.HasValue && input.EndDate.HasValue, x => x.Exchange.BuyDate >= input.StartDate && x.Exchange.BuyDate <= input.EndDate)
                        .WhereIf(input.Status.HasValue, x => x.Exchange.Status == (Enum.EquityCardExchangeStatus?)input.Status);
                // PageBy applies SkipCount and MaxResultCount from listQuery, and ToList executes
                // the paged query. ValidStartTime and ValidEndTime come from the joined record,
                // which may be absent.
                var result = query.PageBy(listQuery).Select(x => new EquityCardExchangePageResponseDto
                {
                    Id = x.Exchange.Id,
                    Mobile = x.Exchange.Mobile,
                    UserId = x.Exchange.UserId,
                    UserName = x.Exchange.UserName,
                    EquityCardId = x.Exchange.EquityCardId,
                    EquityCardName = x.Exchange.EquityCardName,
                    InviterId = x.Exchange.InviterId,
                    InviterName = x.Exchange.InviterName,
                    Status = x.Exchange.Status,
                    BuyDate = x.Exchange.BuyDate,
                    PayAmount = x.Exchange.PayAmount,
                    ValidStartTime = x.Record.ValidityStartTime,
                    ValidEndTime = x.Record.ValidityEndTime,
                }).ToList();
                // Count runs as a second query over the filtered but unpaged set, so TotalCount is
                // the full match count. For example, 45 matches with PageSize 20 give TotalCount
                // 45 and at most 20 items.
                var totalCount = query.Count();
                output = new PagedResultDto<EquityCardExchangePageResponseDto>(totalCount, result);
                return output;
            }
            catch (Exception e)
            {
                // Any failure, including in either query, yields the empty page rather than an
                // exception.
                _logger.LogError(e, "分页获取权益卡兑换列表出现异常");
                return output;
            }
        }

        /// <summary>
        /// 分页导出权益卡兑换
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<EquityCardExchangeExportResponseDto>> GetEquityCardExchangePageExportFunctionAsync(EquityCardExchangeExportRequestDto input)
        {
            var output = new PagedResultDto<EquityCardExchangeExportResponseDto>();
            var listQuery = new PagedAndSortedResultRequestDto { MaxResultCount = input.PageSize };
            var skipCount = 0;
            // Same skip rule as the paged list. With the page 1 and size 10000 set by the export
            // caller, the skip is 0.
            skipCount = (input.PageIndex - 1) * input.PageSize;
            skipCount = skipCount > 0 ? skipCount : 0;
            listQuery.SkipCount = skipCount;
            try
            {
                // An unknown SiteCode again returns an empty result, so the export gets no rows.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
                if (site == null)
                {
                    return output;
                }
                var exchangeQueryable = await _exchangeRepository.GetQueryableAsync();
                var recordQueryable = await _equityCardRecordsRepository.GetQueryableAsync();
                // Builds the same left join, ordering and filters as
                // GetEquityCardExchangePageFunctionAsync. A change to one filter needs the same
                // change in the other, or exported rows will differ from the listed ones.
                var query =
                    exchangeQueryable.GroupJoin(recordQueryable, exchange => exchange.RecordId, record => record.Id, (exchange, r) => new { exchange, r = r.DefaultIfEmpty() })
                        .SelectMany(rm => rm.r, (rm, r) => new { Exchange = rm.exchange, Record = r })
                        .OrderByDescending(x => x.Exchange.CreateTime)
                        .Where(x => x.Exchange.SiteCode == input.SiteCode)
                        .WhereIf(!input.Keyword.IsNullOrEmpty(), x => x.Exchange.Mobile.Contains(input.Keyword))
                        .WhereIf(input.StartDate.HasValue && input.EndDate.HasValue, x => x.Exchange.BuyDate >= input.StartDate && x.Exchange.BuyDate <= input.EndDate)
                        .WhereIf(input.Status.HasValue, x => x.Exchange.Status == (Enum.EquityCardExchangeStatus?)input.Status);
                // Status is turned into text: the enum value 2 becomes "生效中", and every other
                // value becomes "未兑换". ValidTime joins the start and end dates, each formatted
                // yyyy-MM-dd, with nothing between them, giving a 20-character string. It is an
                // empty string when the exchange has no record.
                var result = query.PageBy(listQuery).Select(x => new EquityCardExchangeExportResponseDto
                {
                    Mobile = x.Exchange.Mobile,
                    UserName = x.Exchange.UserName,
                    EquityCardId = x.Exchange.EquityCardId,
                    EquityCardName = x.Exchange.EquityCardName,
                    InviterId = x.Exchange.InviterId,
                    InviterName = x.Exchange.InviterName,
                    Status = (int)x.Exchange.Status == 2 ? "生效中" : "未兑换",
                    BuyDate = x.Exchange.BuyDate,
                    PayAmount = x.Exchange.PayAmount,
                    ValidTime = x.Record == null ? "" : x.Record.ValidityStartTime.ToString("yyyy-MM-dd") + x.Record.ValidityEndTime.ToString("yyyy-MM-dd"),
                }).ToList();
                // Counts the whole filtered set, separately from the page fetched above.
                var totalCount = query.Count();
                output = new PagedResultDto<EquityCardExchangeExportResponseDto>(totalCount, result);
                return output;
            }
            catch (Exception e)
            {
                // Logs and returns the empty output, so a caller cannot tell a failure from a
                // search with no matches.
                _logger.LogError(e, "权益卡兑换列表导出出现异常");
                return output;
            }
        }

        #endregion
    }
}
