/*
 * Serves the signed-in user's capital account. It computes the withdrawable balance, files
 * withdrawal requests that wait for audit, pages the withdrawal and bill histories grouped by
 * month, and books capital movements into the user's extend record with a matching bill row.
 * Balances are read from the user extend record (Capital and CapitalNonWithdrawal). The
 * capital-accounts repository holds the bill rows, each with the old and new capital around one
 * movement. Both methods that change money first take a RedLock distributed lock keyed on the
 * user, which makes concurrent calls for that user wait their turn or fail fast. It also resolves
 * a user's login provider keys for an application and maps WeChat Pay transfer batch status
 * strings to an enum.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RedLockNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common;
using QuaviNia.XTime.Common.Enum.WeChat;
using QuaviNia.XTime.Common.Error;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Site.User.Dtos;

namespace QuaviNia.XTime.Shop.User;


/// <summary>
/// Applies to every member, so callers must be authenticated unless a method is marked
/// AllowAnonymous, which here only the capital movement method is.
/// </summary>
[Authorize]
public class UserCapitalAccountsAppService : ApplicationService, IUserCapitalAccountsAppService
{
    private readonly ILogger<UserCapitalAccountsAppService> _logger;
    private readonly IUserCapitalAccountsRepository _userCapitalAccountsRepository;
    private readonly IUsersRepository _usersRepository;
    private readonly IApplicationsRepository _applicationsRepository;
    /// <summary>
    /// RedLock factory used with two key shapes: "UserWithdrawal:{userId}" for withdrawal requests
    /// and the bare user id for capital movements.
    /// </summary>
    private readonly IDistributedLockFactory _distributedLockFactory;
    private readonly UserWithdrawalManager _userWithdrawalManager;
    private readonly IIdentityUserRepository _identityUserRepository;
    private readonly IUserLoginProvidersRepository _userLoginsProviderKeysRepository;
    private readonly IUserWithdrawalRepository _userWithdrawalRepository;
    private readonly UserCapitalAccountsManager _userCapitalAccountsManager;
    private readonly IAppLoginProvider _appLoginProvider;
    /// <summary>
    /// Used only by the bill query, to switch off the multi-tenant filter for that query.
    /// </summary>
    private readonly IDataFilter _dataFilter;
    private readonly UserCommissionsManager _userCommissionsManager;
    private readonly IApplicationClientsRepository _applicationClientsRepository;
    private readonly IUserExtendsRepository _userExtendsRepository;
    private readonly UserExtendsManager _userExtendsManager;
    public UserCapitalAccountsAppService(
        ILogger<UserCapitalAccountsAppService> logger,
        IUserCapitalAccountsRepository userCapitalAccountsRepository,
        IUsersRepository usersRepository,
        IApplicationsRepository applicationsRepository,
        IDistributedLockFactory distributedLockFactory,
        UserWithdrawalManager userWithdrawalManager,
        IIdentityUserRepository identityUserRepository,
        IUserLoginProvidersRepository userLoginsProviderKeysRepository,
        IUserWithdrawalRepository userWithdrawalRepository,
        UserCapitalAccountsManager userCapitalAccountsManager,
        IAppLoginProvider appLoginProvider,
        IDataFilter dataFilter,
        UserCommissionsManager userCommissionsManager,
        IApplicationClientsRepository applicationClientsRepository,
        IUserExtendsRepository userExtendsRepository,
        UserExtendsManager userExtendsManager)
    {
        _logger = logger;
        _userCapitalAccountsRepository = userCapitalAccountsRepository;
        _usersRepository = usersRepository;
        _applicationsRepository = applicationsRepository;
        _distributedLockFactory = distributedLockFactory;
        _userWithdrawalManager = userWithdrawalManager;
        _identityUserRepository = identityUserRepository;
        _userLoginsProviderKeysRepository = userLoginsProviderKeysRepository;
        _userWithdrawalRepository = userWithdrawalRepository;
        _userCapitalAccountsManager = userCapitalAccountsManager;
        _appLoginProvider = appLoginProvider;
        _dataFilter = dataFilter;
        _userCommissionsManager = userCommissionsManager;
        _applicationClientsRepository = applicationClientsRepository;
        _userExtendsRepository = userExtendsRepository;
        _userExtendsManager = userExtendsManager;
    }

    /// <summary>
    /// 用户提现统一功能
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async virtual Task<UserCapitalAccountsWithdrawalResponseDto> UserWithdrawalFunctionAsync(UserCapitalAccountsWithdrawalRequestDto input)
    {
        UserCapitalAccountsWithdrawalResponseDto response = new();
        try
        {
        }
        catch (Exception e)
        {
            _logger.LogError(e, "用户提现遇到异常");
            throw;
        }
        return response;
    }
    /// <summary>
    /// 用户提现
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async virtual Task<UserWithdrawalResponseDto> UserWithdrawalAsync(UserWithdrawalRequestDto input)
    {
        UserWithdrawalResponseDto response = new();
        try
        {
            var user = await _usersRepository.FindAsync(x => x.Id == CurrentUser.Id.Value).ConfigureAwait(false);
            // The lock is per user and expires after 30 seconds even if it is never released.
            var redLock = await _distributedLockFactory.CreateLockAsync($"UserWithdrawal:{CurrentUser.Id.Value}", TimeSpan.FromSeconds(30)).ConfigureAwait(false);
            // When another request for the same user holds the lock, the lock object is disposed
            // at once and the caller gets the default response, without an exception and without
            // Result set to true.
            if (!redLock.IsAcquired)
            {
                redLock.Dispose();
                return response;
            }
            // Keeps the lock until the unit of work is disposed, after its changes are committed,
            // so a second request for this user cannot compute the balance before this withdrawal
            // row is stored. The null-forgiving operator relies on the UnitOfWork attribute having
            // started a unit of work.
            CurrentUnitOfWork!.Disposed += (_, _) => redLock.Dispose();
            var userExtend = await _userExtendsRepository.FindAsync(x => x.UserId == CurrentUser.Id.Value).ConfigureAwait(false);
            var capital = userExtend?.Capital ?? 0;
            var capitalNonWithdrawal = userExtend?.CapitalNonWithdrawal ?? 0;
            // Withdrawable balance is Capital minus CapitalNonWithdrawal and minus withdrawals still
            // pending auditing, with a missing extend record counting as 0. Example: Capital 100 and
            // CapitalNonWithdrawal 30 give 70, so a request for 80 is refused.
            var pendingWithdrawal = await (await _userWithdrawalRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(x => x.UserId == CurrentUser.Id.Value && x.Status == UserWithdrawalStatus.PendingAuditing)
                .SumAsync(x => x.Capital).ConfigureAwait(false);
            // Pending requests count against the balance as well. Example: Capital 100,
            // CapitalNonWithdrawal 30 and 20 pending give 50.
            var capitalWithdrawal = capital - capitalNonWithdrawal - pendingWithdrawal;
            //提现金额必须大于0
            if (input.Amount <= 0)
            {
                return response;
            }
            //如果小于提现金额
            if (input.Amount.CompareTo(capitalWithdrawal) > 0)
            {
                //余额不足提现
                return response;
            }
            // Only WithdrawalType.Commission gets the commission label; every other type is
            // labelled as a balance withdrawal.
            var synopsis = input.WithdrawalType == WithdrawalType.Commission ? "佣金提现" : "余额提现";
            // Builds the withdrawal in PendingAuditing status without saving it. That status is
            // the one the pending sum above counts, so once this row is stored it lowers the
            // withdrawable balance of later requests.
            var userWithdrawal = await _userWithdrawalManager.CreateNoSaveAsync(
                       input.ClientId,
                       input.SiteCode,
                       input.Amount,
                       UserWithdrawalStatus.PendingAuditing,
                       "悦动生活用户" + synopsis,
                       null,
                       null,
                       null,
                       null,
                       null,
                       input.WithdrawalType).ConfigureAwait(false);

            //佣金提现
            var userCommission = await _userCommissionsManager.GetByUserIdSiteCodeAsync(CurrentUser.Id!.Value, input.SiteCode).ConfigureAwait(false);
            // When the user has a commission record for this site, the amount is added to its
            // pending-audit withdrawal figure. This branch is taken for either withdrawal type,
            // and the update is committed in the same unit of work as the withdrawal row.
            if (userCommission != null)
            {
                await _userCommissionsManager.UpdatePendingAuditingWithdrawNoSaveAsync(userCommission, input.Amount).ConfigureAwait(false); ;
                await _userCommissionsManager.UpdateAsync(userCommission).ConfigureAwait(false);
            }
            await _userWithdrawalRepository.InsertAsync(userWithdrawal).ConfigureAwait(false);
            // This is the only path that returns Result true.
            response = new UserWithdrawalResponseDto()
            {
                Result = true
            };
            return response;
        }
        catch (Exception e)
        {
            // Rethrowing after logging lets the unit of work roll back the withdrawal and
            // commission updates together.
            _logger.LogError(e, "用户提现遇到异常");
            throw;
        }

    }
    /// <summary>
    /// 用户提现列表
    /// </summary>
    [RemoteService(false)]
    [UnitOfWork]
    public async virtual Task<PagedResultDto<UserWithdrawalPageResponseDto>> GetUserWithdrawalPageFunctionAsync(UserWithdrawalPageRequestDto input)
    {
        //定义返回的数据
        PagedResultDto<UserWithdrawalPageResponseDto> response = new();
        try
        {
            //设置Skip和Conut
            PagedAndSortedResultRequestDto pageDto = new PagedAndSortedResultRequestDto()
            {
                MaxResultCount = input.PageSize
            };
            pageDto.SkipCount = input.GetSkipCount();
            //查询体现
            var withdrawalList = new List<(Guid Id, decimal Capital, UserWithdrawalStatus Status, WithdrawalType Type, string? Synopsis, DateTime CreateTime)>();
            // These defaults are only used by the query when both StartDate and EndDate are given,
            // because the date filter below is conditional on exactly that.
            var searchStartDate = DateTime.Now.AddDays(-7).Date;
            var searchEndDate = DateTime.Now.Date;
            if (input.StartDate != null && input.EndDate != null)
            {
                // A start date after the end date returns an empty page rather than an error.
                if (input.StartDate.Value.Date.CompareTo(input.EndDate.Value.Date) > 0)
                {
                    //开始时间大于结束时间--返回空结果
                    return response;
                }
                searchStartDate = input.StartDate.Value.Date;
                // Moves the end to the last tick of the end day, so rows created at any time on
                // that day are included.
                searchEndDate = input.EndDate.Value.Date.AddDays(1).AddTicks(-1);
            }
            // Rows are matched on CreatorId, the user who created the withdrawal, and the type
            // filter applies only when Type is given.
            var withdrawalQueryable = (await _userWithdrawalRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(x => x.CreatorId == CurrentUser.Id!.Value)
                .WhereIf(input.StartDate != null && input.EndDate != null,
                    x => x.CreationTime >= searchStartDate &&
                   x.CreationTime <= searchEndDate)
                .WhereIf(input.Type != null, x => x.Type == input.Type);
            // Newest first, paged in the database, and projected to a tuple so only the shown
            // columns are read.
            var resultWithdrawalList = await withdrawalQueryable
                .OrderByDescending(x => x.CreationTime)
                .PageBy(pageDto)
                .Select(x => new ValueTuple<Guid, decimal, UserWithdrawalStatus, WithdrawalType, string, DateTime>(x.Id, x.Capital, x.Status, x.Type, x.Synopsis, x.CreationTime))
                .ToListAsync().ConfigureAwait(false);

            withdrawalList = resultWithdrawalList;
            // Counts on the filtered but unpaged query, so the total covers all matching rows and
            // not only this page.
            var totalCount = await withdrawalQueryable.CountAsync().ConfigureAwait(false);
            var totalCountList = totalCount;
            // Groups this page's rows by a year-month label. Groups keep the descending creation
            // order, so the newest month comes first, and a month split across two pages appears
            // on both.
            var capitalList = withdrawalList
                .GroupBy(x => x.CreateTime.ToString("yyyy年MM月"))
                .Select(x => new UserWithdrawalPageResponseDto
                {
                    Date = x.Key,
                })
                .ToList();
            capitalList.ForEach(x =>
            {
                // Fills each month by re-matching rows on the same formatted label, so both format
                // strings must stay identical.
                x.WithdrawalList = withdrawalList
                    .Where(s => s.CreateTime.ToString("yyyy年MM月") == x.Date)
                    .Select(s => new UserWithdrawalInfoDto
                    {
                        Id = s.Id,
                        Capital = s.Capital,
                        Status = s.Status,
                        Type = s.Type,
                        Synopsis = s.Synopsis,
                        CreateTime = s.CreateTime,
                    })
                    .ToList();
            });

            response = new PagedResultDto<UserWithdrawalPageResponseDto>(totalCountList, capitalList);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "用户提现分页查询遇到异常");
            throw;
        }
        return response;
    }
    /// <summary>
    /// 账户账单分页查询
    /// </summary>
    [RemoteService(false)]
    [UnitOfWork]
    public async virtual Task<PagedResultDto<UserCapitalAccountsBillPageResponseDto>> GetUserUserCapitalAccountsBillFunctionAsync(UserCapitalAccountsBillPageRequestDto input)
    {
        PagedResultDto<UserCapitalAccountsBillPageResponseDto> response = new();
        try
        {
            //禁用多租户过滤器
            using (_dataFilter.Disable<IMultiTenant>())
            {
                PagedAndSortedResultRequestDto pageDto = new PagedAndSortedResultRequestDto()
                {
                    MaxResultCount = input.PageSize
                };
                // Skip is (PageIndex − 1) × PageSize, floored at 0. Example: PageIndex 3 with
                // PageSize 10 skips 20 rows, while PageIndex 0 or 1 skips none.
                int skipCount = 0;
                skipCount = (input.PageIndex - 1) * input.PageSize;
                skipCount = skipCount > 0 ? skipCount : 0;
                pageDto.SkipCount = skipCount;
                // An anonymous caller gets an empty page.
                if (!CurrentUser.Id.HasValue)
                {
                    return response;
                }
                //查询体现
                var capitalList = new List<(CapitalType Type, CapitalChanngeType ChanngeType, decimal AddCapital, decimal OldCapital, decimal NewCapital, decimal FrozenCapital, string Synopsis, DateTime CreateTime)>();
                var startTime = DateTime.Now;
                var endTime = DateTime.Now;
                if (input.SearchTime.HasValue)
                {
                    // Snaps SearchTime to midnight on the first of its month, and the end to one
                    // second before the next month. Example: the 15th at 10:00 gives the 1st at
                    // 00:00 through the last day at 23:59:59.
                    startTime = input.SearchTime.Value.AddDays(1 - input.SearchTime.Value.Day).Date;
                    endTime = startTime.AddMonths(1).AddSeconds(-1);
                }
                // Still a deferred query. The time window applies only when SearchTime is set, and
                // the change-type filter only when ChanngeType is set.
                var userCapitalList = (await _userCapitalAccountsRepository.GetQueryableAsync().ConfigureAwait(false))
                    .OrderByDescending(x => x.CreateTime)
                    .Where(x => x.UserId == CurrentUser.Id)
                    .WhereIf(input.ChanngeType != null, x => x.ChanngeType == input.ChanngeType)
                    .WhereIf(input.SearchTime != null, x =>
                           x.CreateTime >= startTime &&
                           x.CreateTime <= endTime
                    );
                //获取分页数据
                var resultUserCapitalList = userCapitalList.PageBy(pageDto);
                //自定义结果集
                capitalList = resultUserCapitalList
                    .Select(x => ValueTuple.Create(
                                x.Type,
                                x.ChanngeType,
                                x.AddCapital,
                                x.OldCapital,
                                x.NewCapital,
                                x.FrozenCapital,
                                x.Synopsis,
                                x.CreateTime
                    ))
                    .ToList();
                //计数
                var totalCount = userCapitalList.Count();
                //返回的数据
                var totalCountList = totalCount;
                // Income sums the positive amounts and Expenditure the negative ones, so
                // Expenditure is zero or negative. Example: +50, +20 and −30 in one month give
                // Income 70 and Expenditure −30. Only rows on the current page are summed.
                var dataList = capitalList
                    .GroupBy(x => x.CreateTime.ToString("yyyy年MM月"))
                    .Select(x => new UserCapitalAccountsBillPageResponseDto
                    {
                        Date = x.Key,
                        Income = x.Where(s => s.AddCapital > 0).Sum(s => s.AddCapital),
                        Expenditure = x.Where(s => s.AddCapital < 0).Sum(s => s.AddCapital)
                    })
                    .ToList();
                // Each month's detail list is matched on the same label format used for grouping.
                dataList.ForEach(x =>
                    x.DetailedList = capitalList
                        .Where(s => s.CreateTime.ToString("yyyy年MM月") == x.Date)
                        .Select(s => new UserCapitalAccountsChangeDetailedDto
                        {
                            Type = s.Type,
                            ChanngeType = s.ChanngeType,
                            AddCapital = s.AddCapital,
                            OldCapital = s.OldCapital,
                            NewCapital = s.NewCapital,
                            FrozenCapital = s.FrozenCapital,
                            Synopsis = s.Synopsis,
                            CreateTime = s.CreateTime
                        })
                        .ToList()
                );
                response = new PagedResultDto<UserCapitalAccountsBillPageResponseDto>(totalCountList, dataList);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "账户账单分页查询出现异常");
            throw;
        }
        return response;
    }
    /// <summary>
    /// 用户账户
    /// </summary>
    [RemoteService(false)]
    [UnitOfWork]
    public async virtual Task<UserCapitalAccountsResponseDto> GetUserCapitalAccountsFunctionAsync()
    {
        //返回报文
        var response = new UserCapitalAccountsResponseDto();
        try
        {
            // Anonymous callers and users with no row in the users table both get an empty
            // response.
            if (!CurrentUser.Id.HasValue)
            {
                return response;
            }
            var user = await _usersRepository.FindAsync(x => x.Id == CurrentUser.Id).ConfigureAwait(false);
            if (user == null)
            {
                return response;
            }
            // A user without an extend record reports zero for every amount.
            var userExtend = await _userExtendsRepository.FindAsync(x => x.UserId == user.Id).ConfigureAwait(false);
            var capital = userExtend?.Capital ?? 0;
            var capitalNonWithdrawal = userExtend?.CapitalNonWithdrawal ?? 0;
            // Withdrawable here is Capital minus CapitalNonWithdrawal, without subtracting pending
            // withdrawals. Example: Capital 100 and CapitalNonWithdrawal 30 show 70 even while 20
            // is pending audit.
            UserCapitalAccountsResponseDto responseDto = new()
            {
                Capital = capital,
                CapitalNonWithdrawal = capitalNonWithdrawal,
                CapitalWithdrawal = capital - capitalNonWithdrawal
            };
            response = responseDto;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "账户资金详情查询出现异常");
            throw;
        }
        return response;
    }
    /// <summary>
    /// 用户资金变动: books capital income (a distribution commission, say) into the user's capital account,
    /// its frozen part as not withdrawable, and writes the bill row; a user without an account gets one. The
    /// commission settlement calls it with no one signed in.
    /// </summary>
    [AllowAnonymous]
    [UnitOfWork]
    [RemoteService(false)]
    public async virtual Task<UserCapitalAccountsMovableResponseDto> UserCapitalAccountsMovableFunctionAsync(UserCapitalAccountsMovableRequestDto input)
    {
        try
        {
            // One movement of a user's capital at a time, saved before the lock is released.
            await using var redLock = await _distributedLockFactory.CreateLockAsync($"{input.UserId}", TimeSpan.FromSeconds(20)).ConfigureAwait(false);
            // Unlike the withdrawal path, failing to get the lock throws a user-friendly busy
            // error, so the caller knows the movement was not booked.
            if (!redLock.IsAcquired)
            {
                throw new UserFriendlyException(XTimeErrorCodes.NetworkBusyPleaseTryAgainLater);
            }

            // The first movement for a user creates and inserts the extend record, which then
            // starts from whatever capital the manager initialises.
            var userExtend = await _userExtendsRepository.FindAsync(x => x.UserId == input.UserId).ConfigureAwait(false);
            if (userExtend == null)
            {
                userExtend = await _userExtendsManager.CreateAsync(input.UserId).ConfigureAwait(false);
                await _userExtendsRepository.InsertAsync(userExtend).ConfigureAwait(false);
            }

            // Captured before the amount is applied, so the bill row can show the balance before
            // and after.
            var oldCapital = userExtend.Capital;
            // The manager applies the amount and its frozen part to the record. The new Capital is
            // read back from the record for the bill and the response.
            await _userExtendsManager.AddCapitalAsync(userExtend, input.Capital, input.FrozenCapital).ConfigureAwait(false);
            // autoSave writes the balance at once, while the lock is still held. The lock is only
            // released when the await using scope ends as the method returns.
            await _userExtendsRepository.UpdateAsync(userExtend, autoSave: true).ConfigureAwait(false);
            var bill = await _userCapitalAccountsManager.CreateAsync(input.UserId, input.SiteCode, input.Type, input.ChanngeType, input.MovableType,
                input.Capital, oldCapital, userExtend.Capital, input.FrozenCapital, input.Synopsis).ConfigureAwait(false);
            // The bill row is also saved at once, so it is stored before another movement for this
            // user can start.
            await _userCapitalAccountsRepository.InsertAsync(bill, autoSave: true).ConfigureAwait(false);
            // Reports the amount withdrawable after the movement as Capital minus
            // CapitalNonWithdrawal; pending withdrawals are not subtracted here.
            return new UserCapitalAccountsMovableResponseDto
            {
                UserCapitalAccountsAmountPermitted = userExtend.Capital - userExtend.CapitalNonWithdrawal
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "用户资金变动遇到异常");
            throw;
        }
    }
    /// <summary>
    /// 获取userloginsproviderkeys
    /// </summary>
    [RemoteService(false)]
    public async virtual Task<UserLoginProvidersDto?> GetUserLoginsProviderKeysByAppConfig(Applications application, Guid userId)
    {
        // Finds the client row of the given application. Its Id is matched against login provider
        // names and provider-key rows below.
        var applicationClient = await _applicationClientsRepository.FindAsync(x => x.ApplicationId == application.Id).ConfigureAwait(false);
        _logger.LogInformation("UserId:{UserId}", userId);
        var iUser = await _identityUserRepository.FindAsync(userId).ConfigureAwait(false);
        if (iUser != null)
        {
            _logger.LogInformation("userlogin查询");
            // Prefers the login whose LoginProvider is this client's id, and otherwise falls back
            // to the first login with any other provider.
            var userLogin = iUser.Logins.FirstOrDefault(x => x.LoginProvider == applicationClient.Id.ToString()) ?? iUser.Logins.FirstOrDefault(x => x.LoginProvider != applicationClient.Id.ToString());
            if (userLogin != null)
            {
                _logger.LogInformation("userLoginsProviderKeys查询:{UserLogin}", userLogin.ProviderKey);
                // A login's ProviderKey holds the Guid id of a provider-key row. Guid.Parse throws
                // when the key is not a Guid.
                var userLoginKeyModel = await _userLoginsProviderKeysRepository.FindAsync(x => x.Id == Guid.Parse(userLogin.ProviderKey!)).ConfigureAwait(false);
                // When the row found belongs to another client, the row with the same UnionId
                // under this client is used instead, so a login made through one client can still
                // resolve keys for another.
                if (userLoginKeyModel != null && userLoginKeyModel.ApplicationClientId != applicationClient.Id)
                {
                    _logger.LogInformation($"loginProvider不同,userLoginsProviderKeys查询:{userLoginKeyModel.Id}");
                    userLoginKeyModel = await _userLoginsProviderKeysRepository.FindAsync(x => x.UnionId == userLoginKeyModel.UnionId && x.ApplicationClientId == applicationClient.Id).ConfigureAwait(false);
                }

                var dto = ObjectMapper.Map<UserLoginProviders, UserLoginProvidersDto>(userLoginKeyModel);

                return dto;
            }
        }
        // Returned when the identity user does not exist or has no logins.
        return null;
    }
    /// <summary>
    /// 获取微信转账批次状态
    /// </summary>
    [RemoteService(false)]
    public async virtual Task<WeChatPayBatchStatus> GetWeChatPayBatchStatus(string batchStatus) => batchStatus switch
    {
        //待提交该App付款
        "WAIT_PAY" => WeChatPayBatchStatus.WaitingSubmission,
        //请求已受理--付款请求已受理，等待执行付款
        "ACCEPTED" => WeChatPayBatchStatus.SubmittedFunds,
        //处理中--付款批次启动执行，处理中
        "PROCESSING" => WeChatPayBatchStatus.FundingInProgress,
        //处理完成--处理完成，转账明细内已包含所有转账成功和失败的明细
        "FINISHED" => WeChatPayBatchStatus.ProcessingCompleted,
        //已关闭----部分明细单提交成功，其余全部失败，全部失败或者商户主动关闭付款单均会导致付款单关闭，关闭后不支持重新发起
        "CLOSED" => WeChatPayBatchStatus.Closed,
        _ => WeChatPayBatchStatus.WaitingSubmission
    };
}
