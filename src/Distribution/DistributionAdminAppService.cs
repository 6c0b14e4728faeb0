/*
 * Serves admin operations on distributors and their groups, scoped by site code. It covers paged
 * lists, single-record lookups, status and review changes, group create, rename and delete, income
 * statistics and an Excel export. Every method runs in its own unit of work, is excluded from
 * ABP's auto API by RemoteService(false), and requires an authenticated caller through the
 * class-level Authorize. The list methods share one pattern: check that the site exists, turn a
 * 1-based page index into a skip count, left-join the tables, then page and count the same query.
 * The export calls the statistics list method rather than querying by itself.
 */
using Volo.Abp;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Repositories;
using Microsoft.Extensions.Logging;
using Volo.Abp.Identity;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.User;
using System.Linq.Expressions;
using System.Linq;
using Volo.Abp.Application.Dtos;
using QuaviNia.XTime.Shop.Distribution.Dto.Admin;
using QuaviNia.XTime.Shop.Exceptions;
using System.Threading.Tasks;
using System;
using System.ComponentModel.DataAnnotations;
using QuaviNia.XTime.Common.Helper;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using QuaviNia.XTime.Shop.Distribution.Manager;
using QuaviNia.XTime.Shop.Infrastructure;
using QuaviNia.XTime.Shop.Distribution;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Uow;
using Volo.Abp.Guids;
using QuaviNia.XTime.Shop.User.Enum;
using Microsoft.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.Distribution
{
    /// <summary>
    /// 分销员管理
    /// </summary>
    [Authorize]
    public class DistributionAdminAppService : ApplicationService, IDistributionAdminAppService
    {
        private readonly ISitesRepository _sitesRepository;
        private readonly IDistributionUserGroupsRepository _userGroupsRepository;
        private readonly IUsersRepository _userRepository;
        private readonly ILogger<DistributionAdminAppService> _logger;
        private readonly IDistributionGroupsRepository _groupsRepository;
        private readonly DistributionGroupsManager _distributionGroupsManager;
        private readonly DistributionGroupsUserManager _distributionGroupsUserManager;
        private readonly IDistributionUserStatisticsInfoRepository _userStatisticsInfoRepository;
        private readonly IDistributionUserCodesAppService _distributionUserCodesAppService;

        /// <summary>
        /// Each dependency is stored as given. The parameter named identityUserRepository feeds
        /// _userRepository, which every user lookup and join in this class goes through.
        /// </summary>
        public DistributionAdminAppService(ISitesRepository sitesRepository, IDistributionUserGroupsRepository distributionUserGroupsRepository, IUsersRepository identityUserRepository, ILogger<DistributionAdminAppService> logger, IDistributionGroupsRepository distributionGroupsRepository, DistributionGroupsManager distributionGroupsManager, DistributionGroupsUserManager distributionGroupsUserManager, IDistributionUserStatisticsInfoRepository distributionUserStatisticsInfoRepository, IDistributionUserCodesAppService distributionUserCodesAppService)
        {
            _sitesRepository = sitesRepository;
            _userGroupsRepository = distributionUserGroupsRepository;
            _userRepository = identityUserRepository;
            _logger = logger;
            _groupsRepository = distributionGroupsRepository;
            _distributionGroupsManager = distributionGroupsManager;
            _distributionGroupsUserManager = distributionGroupsUserManager;
            _userStatisticsInfoRepository = distributionUserStatisticsInfoRepository;
            _distributionUserCodesAppService = distributionUserCodesAppService;
        }

        /// <summary>
        /// 分销员管理列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<DistributionGroupsUserPageResponseDto>> GetDistributionGroupsUserPageAsync(DistributionGroupsUserPageRequestDto input)
        {
            // An unknown site code stops the request with a not-found error. The site entity is
            // used only for this check; the query below filters on SiteCode directly.
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);

            if (site == null)
            {
                throw new DataNotExistsErrorException(nameof(site));
            }

            var requestDto = new PagedAndSortedResultRequestDto();
            requestDto.MaxResultCount = input.PageSize;
            // The page index is 1-based. Index 3 with size 20 gives a skip of (3-1)*20 = 40. Index
            // 0 gives -20, which the next line clamps to 0, so any index below 1 returns the first
            // page.
            var skip = (input.PageIndex - 1) * input.PageSize;
            skip = skip > 0 ? skip : 0;
            requestDto.SkipCount = skip;
            // These are deferred queryables. Nothing reaches the database until PageBy/ToList and
            // Count run below.
            var queryable = await _userGroupsRepository.GetQueryableAsync().ConfigureAwait(false);
            var userQueryable = await _userRepository.GetQueryableAsync().ConfigureAwait(false);
            var groupQueryable = await _groupsRepository.GetQueryableAsync().ConfigureAwait(false);

            // The left joins keep a distributor record even when its user or group row is missing,
            // and the projection then falls back to Guid.Empty or null. Each optional filter is
            // skipped when its input is null or empty. Text filters match by substring, and status
            // filters match exactly.
            var query = from a in queryable
                        join b in userQueryable on a.UserId equals b.Id
                        into b_join
                        from b in b_join.DefaultIfEmpty()
                        join c in groupQueryable on a.GroupId equals c.Id
                        into c_join
                        from c in c_join.DefaultIfEmpty()
                        where a.SiteCode == input.SiteCode && (!input.Status.HasValue || a.Status == input.Status)
                        && (!input.ReviewStatus.HasValue || a.ReviewStatus == input.ReviewStatus)
                        && (string.IsNullOrEmpty(input.PhoneNumber) || b.PhoneNumber.Contains(input.PhoneNumber))
                        && (string.IsNullOrEmpty(input.Name) || b.Name.Contains(input.Name))
                        && (string.IsNullOrEmpty(input.GroupName) || c.Name.Contains(input.GroupName))
                        orderby a.Id descending
                        select new { x = b, y = a, z = c };

            // PageBy applies SkipCount and MaxResultCount to the query, which is already ordered
            // by record Id descending.
            var entityList = query.PageBy(requestDto);
            // In the anonymous row, x is the user, y the distributor record and z the group. A
            // missing user gives UserId Guid.Empty and null name and phone. A missing group gives
            // GroupId Guid.Empty and a null group name.
            var list = entityList.Select(x => new DistributionGroupsUserPageResponseDto()
            {
                Id = x.y.Id,
                UserId = x.x != null ? x.x.Id : Guid.Empty,
                Name = x.x != null ? x.x.Name : null,
                PhoneNumber = x.x != null ? x.x.PhoneNumber : null,
                GroupName = x.z != null ? x.z.Name : null,
                GroupId = x.z != null ? x.z.Id : Guid.Empty,
                CustomerRatio = x.y.CustomerRatio,
                PlatformRatio = x.y.PlatformRatio,
                SalesmanRatio = x.y.SalesmanRatio,
                Status = x.y.Status,
                CreationTime = x.y.CreationTime,
                RootInviterId = x.y.RootInviterId,
                InviterId = x.y.InviterId,
                ReviewStatus = x.y.ReviewStatus,
                CreatorId = x.y.CreatorId,
            }).ToList();
            // The count runs on the filtered but unpaged query, so it is the total number of
            // matches across all pages. It is a separate database round trip from the page fetch.
            var count = query.Count();

            var response = new PagedResultDto<DistributionGroupsUserPageResponseDto>(count, list);
            return response;
        }

        /// <summary>
        /// 分销员状态启用禁用
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<CreateUpdateDistributionGroupsUserResponseDto> UpdateStatusAsync(DistributionGroupsUserUpdateStatusDto input)
        {
            var response = new CreateUpdateDistributionGroupsUserResponseDto();

            var responseDto = new CreateUpdateDistributionGroupsUserResponseDto() { };
            // Fetching by Id and taking the first match yields null when nothing matches, and the
            // check below turns that into a not-found error.
            var source = (await _userGroupsRepository.GetListAsync(s => s.Id == input.Id).ConfigureAwait(false)).FirstOrDefault();
            if (source == null)
            {
                throw new DataNotExistsErrorException(nameof(source));
            }

            // The entity's own SetStatus applies the new status before the record is saved.
            source.SetStatus(input.Status);
            var result = await _userGroupsRepository.UpdateAsync(source).ConfigureAwait(false);
            // Result is true when the entity returned by UpdateAsync carries a non-empty Id.
            responseDto.Result = result.Id != Guid.Empty;

            response = responseDto;

            return response;
        }

        /// <summary>
        /// 分销员审核状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<CreateUpdateDistributionGroupsUserResponseDto> UpdateReviewStatusAsync(DistributionGroupsUserUpdateReviewStatusDto input)
        {
            var response = new CreateUpdateDistributionGroupsUserResponseDto();

            var source = (await _userGroupsRepository.GetListAsync(s => s.Id == input.Id).ConfigureAwait(false)).FirstOrDefault();
            if (source == null)
            {
                throw new DataNotExistsErrorException(nameof(source));
            }

            // Only the review status is changed here. The result flag is derived the same way as
            // in UpdateStatusAsync.
            source.SetReviewStatus(input.ReviewStatus);
            var result = await _userGroupsRepository.UpdateAsync(source).ConfigureAwait(false);
            response.Result = result.Id != Guid.Empty;

            return response;
        }

        /// <summary>
        /// 分销员更新
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<CreateUpdateDistributionGroupsUserResponseDto> UpdateAsync(DistributionGroupsUserUpdateDto input)
        {
            var response = new CreateUpdateDistributionGroupsUserResponseDto();

            var source = (await _userGroupsRepository.GetListAsync(s => s.Id == input.Id).ConfigureAwait(false)).FirstOrDefault();
            if (source == null)
            {
                throw new DataNotExistsErrorException(nameof(source));
            }

            // The review status is always overwritten from the input. The inviter and the group
            // are handed to the manager only when supplied: an empty InviterPhone or a Guid.Empty
            // GroupId skips that call.
            source.SetReviewStatus(input.ReviewStatus);
            if (!input.InviterPhone.IsNullOrEmpty())
            {
                await _distributionGroupsUserManager.UpdateInviterUser(source, input.InviterPhone).ConfigureAwait(false);
            }
            if (input.GroupId != Guid.Empty)
            {
                await _distributionGroupsUserManager.UpdateGroup(source, input.GroupId).ConfigureAwait(false);
            }

            // A single UpdateAsync saves the record after all the steps above, within this
            // method's unit of work.
            var result = await _userGroupsRepository.UpdateAsync(source).ConfigureAwait(false);

            response.Result = result.Id != Guid.Empty;

            return response;
        }

        /// <summary>
        /// 分销员-获取单条
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<DistributionGroupsUserDto> SelectAsync(Guid id)
        {
            // Lookup by primary key returns null for an unknown id, which becomes a not-found
            // error. The related lookups further down never throw; each leaves its field null when
            // nothing matches.
            var userGroup = await _userGroupsRepository.FindAsync(id).ConfigureAwait(false);

            if (userGroup == null)
            {
                throw new DataNotExistsErrorException(nameof(userGroup));
            }

            // Mapping fills the record's own fields. Name, phone, inviter phone and group name
            // come from separate lookups because the record holds only the related ids.
            var dto = ObjectMapper.Map<DistributionUserGroups, DistributionGroupsUserDto>(userGroup);

            var user = await _userRepository.FindAsync(x => x.Id == userGroup.UserId).ConfigureAwait(false);
            dto.Name = user?.Name;
            dto.PhoneNumber = user?.PhoneNumber;

            // The inviter phone is taken from the user whose Id equals InviterId. With no such
            // user, it stays null.
            var inviterUser = await _userRepository.FindAsync(x => x.Id == userGroup.InviterId).ConfigureAwait(false);
            dto.InviterPhone = inviterUser?.PhoneNumber;

            var group = await _groupsRepository.FindAsync(userGroup.GroupId).ConfigureAwait(false);
            dto.GroupName = group?.Name;

            return dto;
        }

        /// <summary>
        /// 分销员分组列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<DistributionGroupsPageResponseDto>> GetDistributionGroupsPageAsync(DistributionGroupsPageRequestDto input)
        {
            // This instance is replaced by the one built after the query.
            var response = new PagedResultDto<DistributionGroupsPageResponseDto>();

            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);

            if (site == null)
            {
                throw new DataNotExistsErrorException(nameof(site));
            }

            // This uses the same 1-based paging arithmetic as the distributor list: index 2 with
            // size 10 skips 10 rows, and any index below 1 skips none.
            var requestDto = new PagedAndSortedResultRequestDto();
            requestDto.MaxResultCount = input.PageSize;
            var skip = (input.PageIndex - 1) * input.PageSize;
            skip = skip > 0 ? skip : 0;
            requestDto.SkipCount = skip;
            var groupQueryable = await _groupsRepository.GetQueryableAsync().ConfigureAwait(false);

            // Groups are sorted by Sort descending. The keyword filter is added only for a
            // non-empty keyword, while the site filter always applies.
            var query = groupQueryable.OrderByDescending(s => s.Sort)
                                      .WhereIf(!string.IsNullOrEmpty(input.Keyword), s => s.Name.Contains(input.Keyword))
                                      .Where(x => x.SiteCode == input.SiteCode);

            // Only the group Id and name are projected for each row on the page.
            var list = query.PageBy(requestDto).Select(x => new DistributionGroupsPageResponseDto { GroupId = x.Id, Name = x.Name }).ToList();
            // The total counts every group matching the filters, not just this page.
            var count = query.Count();

            response = new PagedResultDto<DistributionGroupsPageResponseDto>(count, list);
            return response;
        }

        /// <summary>
        /// 分组-创建
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<CreateUpdateDistributionGroupsResponseDto> CreateAsync(DistributionGroupCreateRequestDto input)
        {
            var response = new CreateUpdateDistributionGroupsResponseDto();

            // The manager builds the group entity from the input values. It is stored only by the
            // InsertAsync that follows.
            var group = await _distributionGroupsManager.CreateAsync(input.SiteCode, input.Name, input.Synopsis, input.Code, input.Sort, input.Status).ConfigureAwait(false);

            var result = await _groupsRepository.InsertAsync(group).ConfigureAwait(false);

            // Result uses a null-conditional check on the inserted entity. A non-empty Id yields
            // true.
            response = new CreateUpdateDistributionGroupsResponseDto { Result = result?.Id != Guid.Empty };
            return response;
        }

        /// <summary>
        /// 分组-更新
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task UpdateDistributionGroupsAsync(Guid groupId, DistributionGroupsUpdateRequestDto input)
        {
            // An unknown group id raises a not-found error before any change is attempted.
            var group = await _groupsRepository.FindAsync(x => x.Id == groupId).ConfigureAwait(false);

            if (group == null)
            {
                throw new DataNotExistsErrorException(nameof(group));
            }

            // The rename goes through the manager, using the site code already stored on the group
            // rather than any value from the input.
            await _distributionGroupsManager.SetName(group, input.Name, group.SiteCode).ConfigureAwait(false);

            await _groupsRepository.UpdateAsync(group).ConfigureAwait(false);
        }

        /// <summary>
        /// 分组-删除
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task DeleteDistributionGroupsAsync(Guid groupId)
        {
            var response = new CreateUpdateDistributionGroupsResponseDto();

            var group = await _groupsRepository.FindAsync(x => x.Id == groupId).ConfigureAwait(false);

            if (group == null)
            {
                throw new DataNotExistsErrorException(nameof(group));
            }

            // Deletion is refused while any distributor record still references the group. A
            // single such record makes Count 1 and raises InUseErrorException, so the group row
            // stays in place.
            var userGroups = await _userGroupsRepository.GetListAsync(x => x.GroupId == groupId).ConfigureAwait(false);
            if (userGroups.Count > 0)
            {
                throw new InUseErrorException(nameof(group));
            }

            // The group is deleted by key only after both checks above have passed.
            await _groupsRepository.DeleteAsync(groupId).ConfigureAwait(false);
        }

        /// <summary>
        /// 分销员统计信息分页列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<DistributionUserStatisticsPageResponseDto>> GetDistributionUserStatiticsInfoPageAsync(DistributionUserStatiticsInfoPageRequestDto input)
        {
            // This uses the same site check and paging arithmetic as the distributor list. An
            // unknown site code throws before any query runs.
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);

            if (site == null)
            {
                throw new DataNotExistsErrorException(nameof(site));
            }

            var requestDto = new PagedAndSortedResultRequestDto();
            requestDto.MaxResultCount = input.PageSize;
            var skip = (input.PageIndex - 1) * input.PageSize;
            skip = skip > 0 ? skip : 0;
            requestDto.SkipCount = skip;
            var queryable = await _userGroupsRepository.GetQueryableAsync().ConfigureAwait(false);
            var userQueryable = await _userRepository.GetQueryableAsync().ConfigureAwait(false);
            var groupQueryable = await _groupsRepository.GetQueryableAsync().ConfigureAwait(false);
            var statisticsInfoQueryable = await _userStatisticsInfoRepository.GetQueryableAsync().ConfigureAwait(false);

            // Statistics rows are joined on UserId, not on the distributor record's Id. The join
            // is a left join, so a distributor without statistics still appears, with both income
            // figures set to 0 in the projection. This query filters by status, name and group
            // name only, and sets no ordering before paging.
            var query = from a in queryable
                        join b in userQueryable on a.UserId equals b.Id
                        into b_join
                        from b in b_join.DefaultIfEmpty()
                        join c in groupQueryable on a.GroupId equals c.Id
                        into c_join
                        from c in c_join.DefaultIfEmpty()
                        join d in statisticsInfoQueryable on a.UserId equals d.UserId
                        into d_join
                        from d in d_join.DefaultIfEmpty()
                        where a.SiteCode == input.SiteCode && (!input.Status.HasValue || a.Status == input.Status)
                        && (string.IsNullOrEmpty(input.Name) || b.Name.Contains(input.Name))
                        && (string.IsNullOrEmpty(input.GroupName) || c.Name.Contains(input.GroupName))
                        select new { x = b, y = a, z = c, w = d };

            var entityList = query.PageBy(requestDto);
            // Here x is the user, y the distributor record, z the group and w the statistics row.
            // Income figures fall back to 0 and user fields to Guid.Empty or null when the joined
            // row is missing.
            var list = entityList.Select(x => new DistributionUserStatisticsPageResponseDto()
            {
                Id = x.y.Id,
                UserId = x.x != null ? x.x.Id : Guid.Empty,
                Name = x.x != null ? x.x.Name : null,
                PhoneNumber = x.x != null ? x.x.PhoneNumber : null,
                GroupName = x.z != null ? x.z.Name : null,
                InviterId = x.y.InviterId,
                RootInviterId = x.y.RootInviterId,
                CalculableTotalIncome = x.w != null ? x.w.CalculableTotalIncome : 0,
                TotalIncome = x.w != null ? x.w.TotalIncome : 0,
            }).ToList();
            // Count runs on the filtered unpaged query, giving the total matches across all pages.
            var count = query.Count();

            var response = new PagedResultDto<DistributionUserStatisticsPageResponseDto>(count, list);
            return response;
        }

        /// <summary>
        /// 分销员统计信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<DistributionUserStatisticsDto> SelectStatisticsAsync(Guid id)
        {
            var groupUser = await _userGroupsRepository.FindAsync(id).ConfigureAwait(false);
            var queryable = await _userGroupsRepository.GetQueryableAsync().ConfigureAwait(false);
            var userQueryable = await _userRepository.GetQueryableAsync().ConfigureAwait(false);
            var groupQueryable = await _groupsRepository.GetQueryableAsync().ConfigureAwait(false);
            var statisticsInfoQueryable = await _userStatisticsInfoRepository.GetQueryableAsync().ConfigureAwait(false);

            // These are the same four-way left joins as the paged statistics query, narrowed to
            // the one distributor record whose Id was passed in.
            var query = from a in queryable
                        join b in userQueryable on a.UserId equals b.Id
                        into b_join
                        from b in b_join.DefaultIfEmpty()
                        join c in groupQueryable on a.GroupId equals c.Id
                        into c_join
                        from c in c_join.DefaultIfEmpty()
                        join d in statisticsInfoQueryable on a.UserId equals d.UserId
                        into d_join
                        from d in d_join.DefaultIfEmpty()
                        where a.Id == id
                        select new { x = b, y = a, z = c, w = d };

            // FirstOrDefault yields null when no record has that Id.
            var info = query.FirstOrDefault();

            // A missing record and a record without a statistics row both raise the same not-found
            // error. This differs from the paged list, which shows zeros for a distributor without
            // statistics.
            if (info?.w == null) { throw new DataNotExistsErrorException(nameof(info)); }

            var response = new DistributionUserStatisticsDto();
            // The returned Id is the statistics row's Id, not the distributor record Id that was
            // passed in. All the figures come from the statistics row alone.
            response.Id = info.w.Id;
            response.UserId = info.w.UserId; 
            response.CalculableTotalIncome = info.w.CalculableTotalIncome;
            response.TotalIncome = info.w.TotalIncome;
            response.TotalWithdraw = info.w.TotalWithdraw;
            response.TotalWithdrawAmountThisMonth = info.w.TotalWithdrawAmountThisMonth; 
            response.TotalWithdrawAmountLastMonth = info.w.TotalWithdrawAmountLastMonth;
            response.TotalConsumption = info.w.TotalConsumption; 
            response.TotalConsumptionAmountThisMonth = info.w.TotalConsumptionAmountThisMonth;
            response.TotalConsumptionAmountLastMonth = info.w.TotalConsumptionAmountLastMonth;

            return response;
        }

        /// <summary>
        /// 分销员统计信息列表导出
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<IActionResult> DistributionUserStatisticsExportAsync(DistributionUserStatiticsInfoPageRequestDto input)
        {
            // The caller's input object is changed in place to request the first page with up to
            // 10000 rows. The exported file therefore holds at most 10000 distributors, even when
            // the filters match more.
            input.PageIndex = 1;
            input.PageSize = 10000;
            //设置导出的字段
            var ecc = new ExportColumnCollective();
            // Seven field names are listed here and seven header titles below, in the same order.
            // Keep both lists matched when adding or removing a column.
            ecc.ExportColumnList = new List<ExportColumn>
            {
                new ExportColumn(){Field="Name"},
                new ExportColumn(){Field="PhoneNumber"},
                new ExportColumn(){Field="GroupName"},
                new ExportColumn(){Field="TotalInvitedCount"},
                new ExportColumn(){Field="TotalSuccessInvitedCount"},
                new ExportColumn(){Field="TotalTransInvitedCount"},
                new ExportColumn(){Field="TotalIncome"},
            };
            // The header list holds a single row of titles, wrapped in an outer list.
            ecc.HeaderExportColumnList = new List<List<ExportColumn>> { new List<ExportColumn>{
                new ExportColumn { Title = "昵称" },
                new ExportColumn { Title = "手机号" },
                new ExportColumn { Title = "团队" },
                new ExportColumn { Title = "总邀请人数" },
                new ExportColumn { Title = "成功邀请人数" },
                new ExportColumn { Title = "总转化人数" },
                new ExportColumn { Title = "累计佣金" },
            } };
            //获取数据
            var dailyList = await GetDistributionUserStatiticsInfoPageAsync(input).ConfigureAwait(false);

            // The list method throws for an unknown site code rather than returning null, so that
            // case surfaces as an exception instead of the JSON message below.
            if (dailyList != null)
            {
                //导出
                var exportBytes = EPPlusHelper.Export(dailyList.Items.ToList(), ecc, "分销员业绩统计数据", false);

                string excelFilePath = "";
                // 创建下载文件
                string fileName = $"分销员业绩统计数据-{DateTime.Now:yyyyMMddHHmmssfff}.xlsx";

                // The bytes are returned as a generic binary download. FileDownloadName makes the
                // browser save the file under the name built above: a fixed title, a dash, the
                // local time as 17 digits in yyyyMMddHHmmssfff form, then the .xlsx extension.
                return new FileContentResult(exportBytes, "application/octet-stream")
                {
                    FileDownloadName = fileName
                };
            }
            else
            {
                // When there are no results to export, a JSON object carrying a message is
                // returned instead of a file.
                return new JsonResult(new { message = "下载失败" });
            }
        }
    }
}
