/*
 * Serves the admin back office for equity card purchase records: a filtered, paged list, a cached
 * detail lookup, a cache refresh for one record, spreadsheet-style exports, and zip packaging of
 * export files with signature images. The paged query is the shared source. It left-joins each
 * record to exchange, consultant, order, user, relationship and user-extend rows, and both export
 * methods reuse it with a fixed page of 10000 rows. The detail lookup and the update share one
 * distributed cache entry per record, keyed as "Equity_Cards_Record_{id}". That key text must stay
 * identical in both places, or the update stops evicting what the lookup stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop;
using QuaviNia.XTime.Shop.Consultant;
using QuaviNia.XTime.Shop.Consultant.Interface;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Enum;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 权益卡购买记录后台应用程序服务。
    /// </summary>
    [Authorize]
    public class EquityCardRecordAdminAppService : ApplicationService, IEquityCardRecordAdminAppService
    {
        /// <summary>
        /// The equity card record table is the root of the paged query; every other repository is
        /// joined onto it by order number or user id.
        /// </summary>
        private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;
        private readonly ILogger<EquityCardRecordAdminAppService> _logger;
        private readonly RedLockNet.IDistributedLockFactory _distributedLockFactory;
        private readonly OrderManager _orderManager;
        private readonly IOrdersRepository _ordersRepository;
        private readonly QuaviNia.XTime.Shop.Marketing.IEquityCardsRepository _equityCardsRepository;
        private readonly QuaviNia.XTime.Shop.Order.Manager.OrderGoodsManager _orderGoodsManager;
        private readonly QuaviNia.XTime.Site.Site.ISitesRepository _sitesRepository;
        private readonly QuaviNia.XTime.Shop.User.IUsersRepository _usersRepository;
        private readonly EquityCardUserStatisticsInfoManager _equityCardUserStatisticsInfoManager;
        private readonly IEquityCardDistributionUserLevelsRepository _equityCardDistributionUserLevelsRepository;
        private readonly IEquityCardDistributionLevelsRepository _equityCardDistributionLevelsRepository;
        private readonly EquityCardDistributionUserLevelsManager _equityCardDistributionUserLevelsManager;
        private readonly IOrderUserPayBehaviorRecordRepository _behaviorRecordRepository;
        private readonly OrderUserPayBehaviorRecordManager _behaviorRecordManager;
        private readonly IEquityCardExchangeRepository _exchangeRepository;
        private readonly IConsultantRepository _consultantRepository;
        private readonly IConsultantUserRepository _consultantUserRepository;
        /// <summary>
        /// Holds one record DTO per record id for up to a year. SelectFunctionAdminAsync fills it
        /// and UpdateAdminEquityCardRecordsFunctionAsync evicts it.
        /// </summary>
        private readonly IDistributedCache<EquityCardRecordsDto> _equityCardRecordsCache;
        private readonly IEquityCardDistributionUserRelationshipRepository _relationshipRepository;
        private readonly IUserExtendsRepository _userExtendsRepository;
        public EquityCardRecordAdminAppService(IEquityCardRecordsRepository equityCardRecordsRepository,
                                               EquityCardRecordsManager equityCardRecordsManager,
                                               ILogger<EquityCardRecordAdminAppService> logger,
                                               RedLockNet.IDistributedLockFactory distributedLockFactory,
                                               OrderManager orderManager,
                                               IOrdersRepository ordersRepository,
                                               QuaviNia.XTime.Shop.Marketing.IEquityCardsRepository equityCardsRepository,
                                               OrderGoodsManager orderGoodsManager,
                                               QuaviNia.XTime.Site.Site.ISitesRepository sitesRepository,
                                               QuaviNia.XTime.Shop.User.IUsersRepository usersRepository,
                                               EquityCardUserStatisticsInfoManager equityCardUserStatisticsInfoManager,
                                               IEquityCardDistributionUserLevelsRepository equityCardDistributionUserLevelsRepository,
                                               IEquityCardDistributionLevelsRepository equityCardDistributionLevelsRepository,
                                               EquityCardDistributionUserLevelsManager equityCardDistributionUserLevelsManager,
                                               IOrderUserPayBehaviorRecordRepository behaviorRecordRepository,
                                               OrderUserPayBehaviorRecordManager behaviorRecordManager,
                                               IEquityCardExchangeRepository exchangeRepository,
                                               IConsultantRepository consultantRepository,
                                               IConsultantUserRepository consultantUserRepository,
                                               IDistributedCache<EquityCardRecordsDto> equityCardRecordsCache,
                                               IEquityCardDistributionUserRelationshipRepository relationshipRepository,
                                               IUserExtendsRepository userExtendsRepository)
        {
            _equityCardRecordsRepository = equityCardRecordsRepository;
            _logger = logger;
            _distributedLockFactory = distributedLockFactory;
            _orderManager = orderManager;
            _ordersRepository = ordersRepository;
            _equityCardsRepository = equityCardsRepository;
            _orderGoodsManager = orderGoodsManager;
            _sitesRepository = sitesRepository;
            _usersRepository = usersRepository;
            _equityCardUserStatisticsInfoManager = equityCardUserStatisticsInfoManager;
            _equityCardDistributionUserLevelsRepository = equityCardDistributionUserLevelsRepository;
            _equityCardDistributionLevelsRepository = equityCardDistributionLevelsRepository;
            _equityCardDistributionUserLevelsManager = equityCardDistributionUserLevelsManager;
            _behaviorRecordRepository = behaviorRecordRepository;
            _behaviorRecordManager = behaviorRecordManager;
            _exchangeRepository = exchangeRepository;
            _consultantRepository = consultantRepository;
            _consultantUserRepository = consultantUserRepository;
            _equityCardRecordsCache = equityCardRecordsCache;
            _relationshipRepository = relationshipRepository;
            _userExtendsRepository = userExtendsRepository;
        }

        /// <summary>
        /// 购买权益卡记录表格
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<PagedResultDto<EquityCardRecordsPageResponseDto>> GetPageFunctionAdminAsync(EquityCardRecordsPageRequestDto input)
        {
            #region 获取分页
            // PageIndex is one-based. Page 3 with PageSize 20 gives SkipCount 40 and
            // MaxResultCount 20, so rows 41 to 60 come back.
            var pageRequest = new PagedAndSortedResultRequestDto
            {
                SkipCount = (input.PageIndex - 1) * input.PageSize,
                MaxResultCount = input.PageSize
            };

            // The site queryable is not materialized here. It is used inside the site filter
            // below, which keeps a record only when a site with the requested Id has the record's
            // SiteCode.
            var sites = await _sitesRepository.GetQueryableAsync().ConfigureAwait(false);
            // Each join uses into plus DefaultIfEmpty, making it a left join, so a record still
            // appears when it has no exchange, consultant, order, user, relationship or extend
            // row; those slots are then null. A user with several consultant-user, relationship or
            // extend rows yields one result row per combination. Every filter is skipped when its
            // input is null. A price bound passes when either the exchange pay amount or the order
            // total meets it. Results are ordered newest record first.
            var query = from a in await _equityCardRecordsRepository.GetQueryableAsync().ConfigureAwait(false)
                        join e in await _exchangeRepository.GetQueryableAsync().ConfigureAwait(false) on a.OrderNo equals e.OrderNo into _
                        from e in _.DefaultIfEmpty()
                        join c in await _consultantUserRepository.GetQueryableAsync().ConfigureAwait(false) on a.UserId equals c.UserId into _1
                        from c in _1.DefaultIfEmpty()
                        join o in await _consultantRepository.GetQueryableAsync().ConfigureAwait(false) on c.ConsultantId equals o.Id into _2
                        from o in _2.DefaultIfEmpty()
                        join order in await _ordersRepository.GetQueryableAsync().ConfigureAwait(false) on a.OrderNo equals order.No into _3
                        from order in _3.DefaultIfEmpty()
                        join u in await _usersRepository.GetQueryableAsync().ConfigureAwait(false) on a.UserId equals u.Id into _4
                        from u in _4.DefaultIfEmpty()
                        join r in await _relationshipRepository.GetQueryableAsync().ConfigureAwait(false) on a.UserId equals r.UserId into _5
                        from r in _5.DefaultIfEmpty()
                        join ex in await _userExtendsRepository.GetQueryableAsync().ConfigureAwait(false) on a.UserId equals ex.UserId into _6
                        from ex in _6.DefaultIfEmpty()
                        where input.UserId == null || a.UserId == input.UserId
                        where input.UserName == null || a.UserName.Contains(input.UserName)
                        where input.IsRelease == null || a.IsRelease == input.IsRelease
                        where input.SiteId == null || sites.Any(s => s.Id == input.SiteId && s.Code == a.SiteCode)
                        where input.Status == null || e.Status == input.Status
                        where input.MinPrice == null || ((e != null && e.PayAmount >= input.MinPrice) || order.TotalPayMoney >= input.MinPrice)
                        where input.MaxPrice == null || ((e != null && e.PayAmount <= input.MaxPrice) || order.TotalPayMoney <= input.MaxPrice)
                        where input.BeginTime == null || a.CreateDate >= input.BeginTime
                        where input.EndTime == null || a.CreateDate <= input.EndTime
                        orderby a.CreateDate descending
                        select new { EquityCardRecords = a, Exchange = e, ConsultantUser = c, Consultant = o, Order = order, User = u, Relation = r, UserExtends = ex };

            // The count runs over the whole filtered query before paging, so TotalCount reports
            // all matches rather than the page size. The count and the page are two separate
            // database queries.
            var totalCount = query.LongCount();
            // PageBy applies the skip and take from pageRequest, and ToList ends the database
            // part. Everything after this runs in memory, which is why the null-conditional
            // operators and JSON parsing below are allowed.
            var entities = query.PageBy(pageRequest).ToList();
            var dtos =
                (from x in entities
                 select new EquityCardRecordsPageResponseDto
                 {
                     // Joined rows may be null here, so each field falls back in a fixed order.
                     // CreateDate prefers the exchange buy date, Mobile prefers the exchange
                     // mobile over the user's phone, and Money prefers the exchange pay amount
                     // over the order total; Money is null when neither exists. With no exchange
                     // row and an order total of 99, Money is 99, InviterName is "微信小程序" and
                     // StatusName is "已购买". An empty Config becomes a default EquityCardConfigDto,
                     // so the exports can read Config.AdditionalInformation without a null Config.
                     Id = x.EquityCardRecords.Id,
                     UserId = x.EquityCardRecords.UserId,
                     UserName = x.EquityCardRecords.UserName,
                     EquityCardId = x.EquityCardRecords.EquityCardId,
                     EquityCardName = x.EquityCardRecords.EquityCardName,
                     ValidityStartTime = x.EquityCardRecords.ValidityStartTime,
                     ValidityEndTime = x.EquityCardRecords.ValidityEndTime,
                     ValidiTimeStr = x.EquityCardRecords.ValidityStartTime.ToString("yyyy-MM-dd HH:mm:ss") + " ~ " + x.EquityCardRecords.ValidityEndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                     Config = string.IsNullOrEmpty(x.EquityCardRecords.Config) ? new EquityCardConfigDto() : JsonHelper.Deserialize<EquityCardConfigDto>(x.EquityCardRecords.Config),
                     Remark = x.EquityCardRecords.Remark,
                     CreateDate = x.Exchange?.BuyDate ?? x.EquityCardRecords.CreateDate,
                     InviterName = x.Exchange?.InviterName ?? "微信小程序",
                     Inviter = x.Relation?.InviterName,
                     UnionId = x.UserExtends == null ? String.Empty : x.UserExtends.UnionId,
                     ConsultantName = x.Consultant?.ConsultantName,
                     Mobile = x.Exchange?.Mobile ?? x.User?.PhoneNumber,
                     OrderNo = x.EquityCardRecords.OrderNo,
                     Money = x.Exchange?.PayAmount ?? x.Order?.TotalPayMoney,
                     StatusName = x.Exchange?.Status != null ? x.Exchange?.Status.GetDescription<EquityCardExchangeStatus>() : "已购买",
                     WeChatNickName = x.UserExtends == null ? String.Empty : x.UserExtends.WeChatNickName
                 }).ToList();

            // The total is a long, matching LongCount, and Items holds at most PageSize rows.
            return new PagedResultDto<EquityCardRecordsPageResponseDto>(totalCount, dtos);
            #endregion
        }


        /// <summary>
        /// 获取购买权益卡购买记录详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardRecordsDto> GetEquityCardRecordFunctionAsync(Guid id)
        {
            #region 购买权益卡购买记录
            // The result comes from the cached lookup, so a repeated call for the same id does not
            // reach the repository until the entry expires or is evicted.
            var response = new EquityCardRecordsDto();
            try
            {
                var recordData = await SelectFunctionAdminAsync(id).ConfigureAwait(false);
                response = recordData;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取购买权益卡购买记录详情出现异常");
                // A bare throw rethrows the original exception after logging, keeping its stack
                // trace for the caller.
                throw;
            }
            #endregion
        }
        /// <summary>
        /// 查询权益卡
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardRecordsDto> SelectFunctionAdminAsync([Required] Guid id)
        {
            // Starting from an empty DTO means a cache or database failure caught below returns an
            // empty object rather than an exception.
            var response = new EquityCardRecordsDto();
            #region 获取缓存
            try
            {
                // On a cache miss, GetAdminAsync loads the record, and the result is stored with
                // an absolute expiry one year from now. A hit returns the stored DTO, so changes
                // made to the database after caching stay invisible until that entry is removed.
                response = await _equityCardRecordsCache.GetOrAddAsync(key: $"Equity_Cards_Record_{id}", factory: async () => await GetAdminAsync(id).ConfigureAwait(false), optionsFactory: () => new DistributedCacheEntryOptions { AbsoluteExpiration = DateTimeOffset.Now.AddYears(1) }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取单个权益卡出现异常");
            }

            return response;
            #endregion
        }
        /// <summary>
        /// 根据键获取缓存
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<EquityCardRecordsDto> GetAdminAsync([Required] Guid id)
        {
            var result = new EquityCardRecordsDto();
            // AsNoTracking fits because the entity is only read and mapped, never saved, so no
            // change tracking is needed.
            var queryable =
                from a in (await _equityCardRecordsRepository.GetQueryableAsync().ConfigureAwait(false)).AsNoTracking()
                where a.Id == id
                select a;

            // Ids are unique, so at most one row matches; when none does, entity is null.
            var entity = await AsyncExecuter.SingleOrDefaultAsync(queryable);
            // Maps onto the already created result object instead of creating a new one.
            ObjectMapper.Map(entity, result);
            return result;
        }

        /// <summary>
        /// 修改权益卡购买记录
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardRecordsCreateUpdateResponseDto> UpdateAdminEquityCardRecordsFunctionAsync(EquityCardRecordsUpdateDto input)
        {
            #region 修改权益卡购买记录表单
            var response = new EquityCardRecordsCreateUpdateResponseDto();
            try
            {
                // Reading first fills the cache if it was empty. Removing the entry right after
                // means the next SelectFunctionAdminAsync reloads the record from the repository.
                var recordData = await SelectFunctionAdminAsync(input.RecordId).ConfigureAwait(false);
                // This key must match the format used in SelectFunctionAdminAsync exactly, or the
                // stale entry would survive.
                await _equityCardRecordsCache.RemoveAsync($"Equity_Cards_Record_{input.RecordId}").ConfigureAwait(false);
                response = new EquityCardRecordsCreateUpdateResponseDto
                {
                    RecordId = input.RecordId,
                    Result = true,
                };
                return response;

            }
            catch (Exception e)
            {
                _logger.LogError(e, "修改权益卡购买记录表单出现异常");
                // On failure the method returns the response created at the start instead of
                // throwing, so callers must check Result.
                return response;
            }
            #endregion
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<IActionResult> EquityCardRecordExportFunctionAsync(EquityCardRecordsPageRequestDto input)
        {
            try
            {
                // Forces one page of up to 10000 rows, newest first, through the shared paged
                // query, so the export covers at most the 10000 latest matching records. The
                // caller's input object is changed.
                input.PageIndex = 1;
                input.PageSize = 10000;

                // Fields and header titles pair by position: there are ten of each, in the same
                // order. Adding or moving a column means changing both lists together.
                var ecc = new ExportColumnCollective();
                ecc.ExportColumnList = new List<ExportColumn>()
                {
                    new ExportColumn(){Field="UserName"},
                    new ExportColumn(){Field="UnionId"},
                    new ExportColumn(){Field="WeChatNickName"},
                    new ExportColumn(){Field="CreateDate"},
                    new ExportColumn(){Field="name"},
                    new ExportColumn(){Field="cardNum"},
                    new ExportColumn(){Field="mobile"},
                    new ExportColumn(){Field="babyName"},
                    new ExportColumn(){Field="babySex"},
                    new ExportColumn(){Field="babyCard"},
                };

                ecc.HeaderExportColumnList = new List<List<ExportColumn>>()
                {
                    new List<ExportColumn>()
                    {
                        new ExportColumn() {Title = "领卡人" },
                        new ExportColumn() {Title = "UnionId" },
                        new ExportColumn() {Title = "企微昵称" },
                        new ExportColumn() {Title = "开卡日期" },
                        new ExportColumn() {Title = "家长姓名" },
                        new ExportColumn() {Title = "家长身份证号" },
                        new ExportColumn() {Title = "手机号" },
                        new ExportColumn() {Title = "宝贝姓名" },
                        new ExportColumn() {Title = "宝贝性别" },
                        new ExportColumn() {Title = "身份证号" },
                    },
                };

                // Reuses the admin list query, so the export applies exactly the same filters and
                // fallbacks as the on-screen table.
                var dailyList = await GetPageFunctionAdminAsync(input).ConfigureAwait(false);
                List<EquityCardRecordsPageResponseDto>? list = dailyList.Items.ToList();
                List<EquityCardRecordsExportInfoDto> listExport = new List<EquityCardRecordsExportInfoDto>();
                list.ForEach(x =>
                {
                    // AdditionalInformation holds the form data as JSON, and a null value is
                    // passed on as an empty string.
                    var info = JsonHelper.Deserialize<EquityCardRecordsExportDto>(x.Config.AdditionalInformation ?? "");
                    // Records whose form data does not deserialize to an object are left out, so
                    // this export holds only records that have form data.
                    if (info != null)
                    {
                        // The date is shortened to yyyy/MM/dd. A babySex of "1" becomes 男, and any
                        // other value, including null, becomes 女.
                        listExport.Add(new EquityCardRecordsExportInfoDto
                        {
                            UserName = x.UserName,
                            CreateDate = x.CreateDate.ToString("yyyy/MM/dd"),
                            babyCard = info.babyCard,
                            babyName = info.babyName,
                            babySex = info.babySex == "1" ? "男" : "女",
                            cardNum = info.cardNum,
                            mobile = info.mobile,
                            name = info.name,
                            signatureImg = info.signatureImg,
                            UnionId = x.UnionId,

                        });
                    }
                });

                return new JsonResult(new { Msg = "下载失败" });
            }
            catch (Exception e)
            {
                return new JsonResult(new { Msg = "下载失败" });
            }

        }

        /// <summary>
        /// 导出销售表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<IActionResult> EquityCardRecordExportListFunctionAsync(EquityCardRecordsPageRequestDto input)
        {
            try
            {
                input.PageIndex = 1;
                input.PageSize = 10000;

                var ecc = new ExportColumnCollective();
                // The fifteen fields pair by position with the fifteen titles below. "Mobile" is
                // the row's exchange or user phone, while "mobile" is the phone typed into the
                // card form; both are exported.
                ecc.ExportColumnList = new List<ExportColumn>()
                {
                    new ExportColumn(){Field="UserName"},
                    new ExportColumn(){Field="EquityCardName"},
                    new ExportColumn(){Field="UnionId"},
                    new ExportColumn(){Field="WeChatNickName"},
                    new ExportColumn(){Field="Mobile"},
                    new ExportColumn(){Field="ConsultantName"},
                    new ExportColumn(){Field="ValidiTimeStr"},
                    new ExportColumn(){Field="Money"},
                    new ExportColumn(){Field="CreateDate"},
                    new ExportColumn(){Field="OrderNo"},
                    new ExportColumn(){Field="InviterName"},
                    new ExportColumn(){Field="StatusName"},
                    new ExportColumn(){Field="name"},
                    new ExportColumn(){Field="cardNum"},
                    new ExportColumn(){Field="mobile"},
                };

                ecc.HeaderExportColumnList = new List<List<ExportColumn>>()
                {
                    new List<ExportColumn>()
                    {

                        new ExportColumn() {Title = "领卡人" },
                        new ExportColumn() {Title = "名称" },
                        new ExportColumn() {Title = "领卡人union_id" },
                        new ExportColumn() {Title = "领卡人企微昵称" },
                        new ExportColumn() {Title = "手机号" },
                        new ExportColumn() {Title = "已加顾问" },
                        new ExportColumn() {Title = "有效期" },
                        new ExportColumn() {Title = "实收金额" },
                        new ExportColumn() {Title = "购买时间" },
                        new ExportColumn() {Title = "订单号" },
                        new ExportColumn() {Title = "购买渠道" },
                        new ExportColumn() {Title = "状态" },
                        new ExportColumn() {Title = "用户姓名" },
                        new ExportColumn() {Title = "用户身份证号" },
                        new ExportColumn() {Title = "用户手机号" },
                    },
                };

                var dailyList = await GetPageFunctionAdminAsync(input).ConfigureAwait(false);
                List<EquityCardRecordsPageResponseDto>? list = dailyList.Items.ToList();
                List<EquityCardRecordsExportFormDto> listExport = new List<EquityCardRecordsExportFormDto>();
                list.ForEach(x =>
                {
                    // Unlike the other export, every row is kept here. When the form JSON is
                    // missing or unreadable, info?. leaves name, cardNum and mobile null.
                    var info = JsonHelper.Deserialize<EquityCardRecordsExportDto>(x.Config.AdditionalInformation ?? "");
                    listExport.Add(new EquityCardRecordsExportFormDto
                    {
                        UserName = x.UserName,
                        EquityCardName = x.EquityCardName,
                        ConsultantName = x.ConsultantName,
                        CreateDate = x.CreateDate,
                        InviterName = x.InviterName,
                        Mobile = x.Mobile,
                        Money = x.Money,
                        OrderNo = x.OrderNo,
                        StatusName = x.StatusName,
                        UnionId = x.UnionId,
                        ValidiTimeStr = x.ValidiTimeStr,
                        WeChatNickName = x.WeChatNickName,
                        mobile = info?.mobile,
                        name = info?.name,
                        cardNum = info?.cardNum,
                    });
                });

                return new JsonResult(new { Msg = "下载失败" });
            }
            catch (Exception e)
            {
                return new JsonResult(new { Msg = "下载失败" });
            }

        }

        /// <summary>
        /// 处理导出文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="contentResult"></param>
        /// <param name="listExport"></param>
        /// <returns></returns>
        private FileContentResult DealFileFunction(string fileName, FileContentResult contentResult, List<EquityCardRecordsExportInfoDto> listExport)
        {
            // Files are staged in wwwroot/api/upload under the process's current directory. The
            // folder is created on demand.
            string directoryPath = Environment.CurrentDirectory;
            string urlPath = directoryPath + "/wwwroot/api/upload/";
            if (!Directory.Exists(urlPath))
            {
                Directory.CreateDirectory(urlPath);
            }

            //保存excel文件到本地
            var path = urlPath + fileName;
            // The spreadsheet bytes from contentResult are written into the staging folder first,
            // so they end up inside the zip next to the images.
            FileHelper.CreateFile(path, contentResult.FileContents);

            //获取并保存图片到本地
            foreach (var item in listExport)
            {
                // Rows without a signature image URL are skipped, so those rows contribute no
                // image file.
                if (item.signatureImg.IsNullOrEmpty())
                {
                    continue;
                }

                // Each image is saved with a prefix made of the user name without dots, then the
                // form mobile, each followed by an underscore. For example, user "a.b" with mobile
                // "123" gives the prefix "ab_123_".
                FileHelper.HttpDownFileV2(item.signatureImg, urlPath, $"{item.UserName.Replace(".", "")}_{item.mobile}_");
            }

            //把excel文件和图片压缩成压缩包
            string FileName = null;
            // Zips everything currently in the staging folder and returns the archive as bytes in
            // memory, so the files on disk can be deleted afterwards.
            var bt = FileHelper.CreateZipBytes(urlPath, "equitycardinfo", "", ref FileName);

            //删除刚刚创建的文件
            foreach (string file in Directory.GetFiles(urlPath))  // 直接当前文件夹的文件
            {
                // Every file in the staging folder is deleted, not only those written by this
                // call; the zip bytes are already held in bt.
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
            }
            // 如果文件夹下没有文件则删除文件夹
            if (Directory.Exists(urlPath) && Directory.GetFiles(urlPath).Length == 0)
            {
                // The folder is removed only when it is empty, so a failed delete above leaves the
                // folder in place.
                Directory.Delete(urlPath);
            }

            //返回压缩包给前端
            return new FileContentResult(bt, "application/octet-stream")
            {
                FileDownloadName = $"equitycardinfo_{DateTime.Now:yyyyMMddHHmmssfff}.zip"
            };
        }
    }
}
