/*
 * Admin service for user withdrawals: it lists withdrawal requests page by page and records an
 * admin's decision on one. Listing joins withdrawals to their creators and filters by site, status
 * and an optional date range. Approval marks the record approved, saves it, then passes its
 * amount, site, client and type to the capital-account service to move the money out of usable
 * funds. Rejection gives a commission withdrawal's amount back out of the creator's pending-audit
 * commission and then marks the withdrawal reviewed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User.Dto.Admin;
using QuaviNia.XTime.Shop.User.Manager;

namespace QuaviNia.XTime.Shop.User
{
    /// <summary>
    /// Every method needs an authenticated caller. No per-permission check is made here.
    /// </summary>
    [Authorize]
    public class UserWalletAdminAppService : ApplicationService, IUserWalletAdminAppService
    {
        /// <summary>
        /// All dependencies are injected once and never reassigned. The repositories build queries
        /// and updates, and the managers hold the withdrawal and commission rules.
        /// </summary>
        private readonly ILogger<UserWalletAdminAppService> _logger;
        private readonly IUserWithdrawalRepository _userWithdrawalRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly UserWithdrawalManager _userWithdrawalManager;
        private readonly IUserCapitalAccountsAdminService _userCapitalAccountsAdminService;
        private readonly UserCommissionsManager _userCommissionsManager;
        private readonly IUserCommissionsRepository _userCommissionsRepository;

        public UserWalletAdminAppService(ILogger<UserWalletAdminAppService> logger,
            IUserWithdrawalRepository userWithdrawalRepository,
            IUsersRepository usersRepository,
            UserWithdrawalManager userWithdrawalManager,
            UserCommissionsManager userCommissionsManager,
            IUserCommissionsRepository userCommissionsRepository,
            IUserCapitalAccountsAdminService userCapitalAccountsAdminService
            )
        {
            _logger = logger;
            _userWithdrawalRepository = userWithdrawalRepository;
            _usersRepository = usersRepository;
            _userWithdrawalManager = userWithdrawalManager;
            _userCommissionsManager = userCommissionsManager;
            _userCommissionsRepository = userCommissionsRepository;
            _userCapitalAccountsAdminService = userCapitalAccountsAdminService;
        }
        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<PagedResultDto<UserWithdrawalPageResponseDto>> GetUserWithdrawalPageAsync(UserWithdrawalPageRequestDto input)
        {
            PagedResultDto<UserWithdrawalPageResponseDto> result = new PagedResultDto<UserWithdrawalPageResponseDto>();
            PagedAndSortedResultRequestDto page = new PagedAndSortedResultRequestDto();
            try
            {
                #region 赋值Page
                page.MaxResultCount = input.PageSize;
                page.SkipCount = input.GetSkipCount();
                #endregion

                // A start date later than the end date returns the empty result at once, with no
                // query run. For example, start 10 March and end 1 March gives zero items.
                if (input != null && input.StartDate.HasValue && input.EndDate.HasValue && input.StartDate.Value > input.EndDate.Value)
                {
                    return result;
                }

                // Both sources stay as IQueryable, so the join, filters, sort and paging below run
                // as one database query.
                var users = await _usersRepository.GetQueryableAsync();
                var userWithdrawals = await _userWithdrawalRepository.GetQueryableAsync();
                //left join 获取提现申请用户名

                var join = from userWithdrawal in userWithdrawals
                           join user in users
                           on userWithdrawal.CreatorId equals user.Id into u
                           from um in u.DefaultIfEmpty()
                           select new { UserWithdrawal = userWithdrawal, User = um };

                // The site filter is always applied. The status filter applies only when a status
                // is given. The date filter applies only when both dates are present, and it
                // includes both ends.
                var where = join.Where(x => x.UserWithdrawal.SiteCode == input.SiteCode)
                    .WhereIf(input.Status.HasValue, x => x.UserWithdrawal.Status == input.Status.Value)

                    .WhereIf(input != null && input.StartDate.HasValue && input.EndDate.HasValue,
                    x => x.UserWithdrawal.CreationTime >= input.StartDate.Value && x.UserWithdrawal.CreationTime <= input.EndDate.Value);

                #region 按时间排序
                // Sorting newest-first before PageBy keeps pages stable and in order. Paging
                // before Select means only one page of rows is projected and loaded.
                var members = await where.OrderByDescending(x => x.UserWithdrawal.CreationTime)
                    .PageBy(page)
                    .Select(x => new UserWithdrawalPageResponseDto
                    {
                        Id = x.UserWithdrawal.Id,
                        Capital = x.UserWithdrawal.Capital,
                        Status = x.UserWithdrawal.Status,
                        Type = x.UserWithdrawal.Type,
                        CreateId = x.UserWithdrawal.CreatorId,
                        CreateName = x.User.Name,
                        CreateTime = x.UserWithdrawal.CreationTime,
                    })
                    .ToListAsync()
                    ;
                #endregion

                result.Items = members;
                // The count runs on the filtered but unpaged query, so TotalCount is the full
                // number of matches and not the page size.
                result.TotalCount = await where.CountAsync();
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the caller still sees the failure and the
                // unit of work is not completed.
                _logger.LogError(ex, "获取用户提现分页列表异常");
                throw;
            }
            return result;
        }
        /// <summary>
        /// 审核用户提现
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<UserWithdrawalExamineResponseDto> ExamineUserWithdrawalAsync(Guid id, UserWithdrawalExamineRequestDto input)
        {
            UserWithdrawalExamineResponseDto response = new UserWithdrawalExamineResponseDto();
            try
            {
                // The record is loaded through the manager, so a missing id is handled there
                // before any change is made.
                UserWithdrawal withdrawal = await _userWithdrawalManager.GetAsync(id);
                if (input.Status == UserWithdrawalExamineStatus.Yes)
                {
                    //调用提现 用户資金赋值 用户id，金额: the approved record is paid out (step 2) to the WeChat
                    // login of the app it was requested through.
                    withdrawal.AuditStatus = QuaviNia.XTime.Common.Enum.AuditStatusEnum.通过;
                    // autoSave flushes the approved audit status before the capital service runs.
                    // That service therefore works on the updated row within the same unit of
                    // work.
                    await _userWithdrawalRepository.UpdateAsync(withdrawal, autoSave: true);
                    // Step 2 with FromAudit true marks the call as coming from review.
                    // FrozenCapital is 0, and the full Capital is taken from usable funds.
                    // CreatorId.Value throws if the withdrawal has no creator.
                    UserCapitalAccountsWithdrawalRequestDto requestDto = new UserCapitalAccountsWithdrawalRequestDto
                    {
                        Id = withdrawal.Id, Step = 2, Payment = QuaviNia.XTime.Common.Enum.PaymentEnum.微信,
                        UserWithdrawalNumber = withdrawal.UserWithdrawalNumber, WithdrawalAmount = withdrawal.Capital,
                        UserId = withdrawal.CreatorId.Value,
                        SiteCode = withdrawal.SiteCode,
                        ClientId = withdrawal.ClientId,
                        Amount = withdrawal.Capital,
                        FrozenCapital = 0,
                        MovableType = UserCapitalAccountMovableType.Withdrawal,
                        Type = CapitalType.Usable,
                        WithdrawalType = withdrawal.Type,
                        FromAudit = true
                    };
                    var withdrawalResponse = await _userCapitalAccountsAdminService.UserWithdrawalFunctionAsync(requestDto);
                    // A null reply returns the response with Result left unset. The caller sees no
                    // success flag, but the audit-status update has already been issued.
                    if (withdrawalResponse == null)
                    {
                        return response;
                    }
                }
                else
                {
                    //驳回，返回可佣金赎回数
                    if (withdrawal.Type == WithdrawalType.Commission)
                    {
                        // Only commission withdrawals hold an amount in the creator's
                        // pending-audit commission. Other types skip this and are only marked
                        // reviewed.
                        var commission = await _userCommissionsManager
                            .GetByUserIdSiteCodeAsync(withdrawal.CreatorId.Value, withdrawal.SiteCode);
                        if (commission != null)
                        {
                            //减少待审核中的提成
                            await _userCommissionsManager.UpdatePendingAuditingWithdrawNoSaveAsync(commission, -withdrawal.Capital);
                            // The manager changes the entity without saving. This update is
                            // persisted when the unit of work completes. For a Capital of 50, the
                            // pending-audit amount drops by 50.
                            await _userCommissionsRepository.UpdateAsync(commission);
                        }
                    }
                    // Rejected withdrawals end in the Reviewed status. The approval branch leaves
                    // status changes to the capital service.
                    await _userWithdrawalManager.UpdateStatus(withdrawal, XTime.Shop.Enum.UserWithdrawalStatus.Reviewed);
                }
               
                // Result is set true only on paths that reach here, meaning rejection or an
                // approval whose capital call returned a reply.
                response = new UserWithdrawalExamineResponseDto { Result = true };
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "审核用户提现异常");
                throw;
            }
        }
    }
}
