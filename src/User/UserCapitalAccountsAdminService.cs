/*
 * Moves money in and out of a user's wallet row, which is the UserExtends record holding Balance
 * and BalanceFrozen. A two-step withdrawal first records an application with a 1% fee, then pays
 * out an approved record through Alipay or WeChat Pay; the WeChat path finds the user's Openid
 * through GetUserLoginsProviderKeysByAppConfig. A separate method freezes or unfreezes part of the
 * balance. Both money methods run under a Redis distributed lock and inside an ABP unit of work,
 * and they log every failure and rethrow it as a UserFriendlyException. All methods are marked
 * RemoteService(false), so ABP does not expose them as HTTP endpoints.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using RedLockNet;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Common.Enum.WeChat;
using QuaviNia.XTime.Common.Error;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Shop.User.Dto.Admin;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Site.User.Dtos;

namespace QuaviNia.XTime.Shop.User
{
    /// <summary>
    /// 用户资金账户相关
    /// </summary>
    [Authorize]
    public class UserCapitalAccountsAdminService : Volo.Abp.Application.Services.ApplicationService, IUserCapitalAccountsAdminService
    {
        private readonly ILogger<UserCapitalAccountsAdminService> _logger;
        /// <summary>
        /// Creates the RedLock locks that keep two calls with the same key from running at once in
        /// the withdrawal and the freeze/unfreeze methods.
        /// </summary>
        private readonly IDistributedLockFactory _distributedLockFactory;
        private readonly IUsersRepository _usersRepository;
        private readonly UserWithdrawalManager _userWithdrawalManager;
        private readonly IUserWithdrawalRepository _userWithdrawalRepository;
        private readonly UserCommissionsManager _userCommissionsManager;
        private readonly IIdentityUserRepository _identityUserRepository;
        private readonly IUserLoginProvidersRepository _userLoginsProviderKeysRepository;

        private readonly UserCapitalAccountsManager _userCapitalAccountsManager;
        private readonly IUserCapitalAccountsRepository _userCapitalAccountsRepository;
        private readonly IApplicationClientsRepository _applicationClientsRepository;
        /// <summary>
        /// Holds the wallet row (Balance, BalanceFrozen) that both money methods load tracked and
        /// that the freeze method writes.
        /// </summary>
        private readonly IUserExtendsRepository _userExtendsRepository;
        private readonly UserExtendsManager _userExtendsManager;
        private readonly IApplicationsRepository _applicationsRepository;

        /// <summary>
        /// The constructor only stores the injected services and does no work.
        /// </summary>
        public UserCapitalAccountsAdminService(
            ILogger<UserCapitalAccountsAdminService> logger,
            IDistributedLockFactory distributedLockFactory,
            IUsersRepository usersRepository,
            UserWithdrawalManager userWithdrawalManager,
            IUserWithdrawalRepository userWithdrawalRepository,
            UserCommissionsManager userCommissionsManager,
            IIdentityUserRepository identityUserRepository,
            IUserLoginProvidersRepository userLoginsProviderKeysRepository,
            UserCapitalAccountsManager userCapitalAccountsManager,
            IUserCapitalAccountsRepository userCapitalAccountsRepository
            , IApplicationClientsRepository applicationClientsRepository
            , IUserExtendsRepository userExtendsRepository
            , UserExtendsManager userExtendsManager
            , IApplicationsRepository applicationsRepository)
        {
            _logger = logger;
            _distributedLockFactory = distributedLockFactory;
            _usersRepository = usersRepository;
            _userWithdrawalManager = userWithdrawalManager;
            _userWithdrawalRepository = userWithdrawalRepository;
            _userLoginsProviderKeysRepository = userLoginsProviderKeysRepository;
            _userCommissionsManager = userCommissionsManager;
            _identityUserRepository = identityUserRepository;
            _userCapitalAccountsManager = userCapitalAccountsManager;
            _userCapitalAccountsRepository = userCapitalAccountsRepository;
            _applicationClientsRepository = applicationClientsRepository;
            _userExtendsRepository = userExtendsRepository;
            _userExtendsManager = userExtendsManager;
            _applicationsRepository = applicationsRepository;
        }

        /// <summary>
        /// 用户提现
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<UserCapitalAccountsWithdrawalResponseDto> UserWithdrawalFunctionAsync(UserCapitalAccountsWithdrawalRequestDto input)
        {
            // Whichever step runs fills this same object; a step 2 call only ever sets the
            // transfer code on it.
            UserCapitalAccountsWithdrawalResponseDto response = new UserCapitalAccountsWithdrawalResponseDto();

            try
            {
                // The lock is keyed on input.Id alone, so calls with the same Id are serialized
                // whatever their step, while calls with different Ids for one user are not.
                var lockKey = $"{input.Id}";
                // The lock expires after 20 seconds; await using releases it when the method
                // returns or throws.
                await using var redLock = await _distributedLockFactory.CreateLockAsync(lockKey, TimeSpan.FromSeconds(20));
                if (redLock.IsAcquired)
                {
                    var userModel = await _identityUserRepository.GetAsync(input.UserId, true);
                    if (userModel == null)
                    {

                        throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalUserIsEmpty);
                    }

                    // The second argument true loads the row with details, so the unit of work
                    // tracks it.
                    var userExtends = await _userExtendsRepository.FindAsync(x => x.UserId == userModel.Id, true);
                    if (userExtends == null)
                    {
                        throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalUserWalletIsEmpty);
                    }

                    // Only the available Balance counts and BalanceFrozen is not usable. This
                    // check runs before both steps, so a step 2 call also needs WithdrawalAmount
                    // within the current balance.
                    var amountPermitted = userExtends.Balance;

                    if (input.WithdrawalAmount > amountPermitted)
                    {
                        throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalInsufficientBalance);
                    }

                    // Step 1 computes the fee and records the application; this method changes no
                    // balance field here.
                    if (input.Step == 1)
                    {
                        var funPermitted = input.WithdrawalAmount;//提现金额

                        var feeRate = 0.01m;//费率
                        var feeMaximum = 25;//手续费最大值
                        int transactionDays = 0;
                        // Example: a WithdrawalAmount of 100 gives actualAmount 99.00 and
                        // chargeAmount 1.00. For 5000, 1% is 50, so chargeAmount is capped at 25,
                        // while actualAmount still uses the full rate and comes to 4950.00.
                        var actualAmount = funPermitted * ((1.00m) - feeRate);//实际提现金额
                        // Math.Round with no midpoint argument rounds halves to even, so 0.125
                        // becomes 0.12; the fee below is rounded the same way.
                        actualAmount = Math.Round(actualAmount, 2);
                        decimal chargeAmount = (funPermitted * feeRate) > feeMaximum ? feeMaximum : (funPermitted * feeRate);//扣除手续费
                        chargeAmount = Math.Round(chargeAmount, 2);
                        //提现申请记录
                        var entity = await _userWithdrawalManager.CreateAsync(userModel.Id, funPermitted, actualAmount, chargeAmount, feeRate, transactionDays);
                        var dto = ObjectMapper.Map<UserWithdrawal, UserWithdrawalDto>(entity);
                        // NeedPassword set to true tells the caller that step 2 comes next.
                        response.NeedPassword = true;
                        response.UserCapitalAccountsWithdrawal = dto;
                    }
                    else if (input.Step == 2)
                    {
                        // Step 2 pays out an existing record, and the Payment value picks the
                        // channel.
                        if (input.Payment == PaymentEnum.支付宝)//更新提现申请记录
                        {
                            // Only this user's record with this Id qualifies, and only if its
                            // audit status is 通过 and it is not already 转账成功 or 正在打款, so a payout
                            // that is done or in progress cannot start again.
                            var existingWithdrawal = await _userWithdrawalRepository.FindAsync(x => !(x.TransferStatus == TransferStatusEnum.转账成功 || x.TransferStatus == TransferStatusEnum.正在打款) && x.AuditStatus == AuditStatusEnum.通过 && (x.UserId == input.UserId) && (x.Id == input.Id), true);
                            if (existingWithdrawal == null) { throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalIsEmpty); }
                            // The caller must also send the record's UserWithdrawalNumber; a
                            // mismatched Id and number pair is refused.
                            if (existingWithdrawal.UserWithdrawalNumber != input.UserWithdrawalNumber) { throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalCodeDoesNotMatch); }
                            // The amount sent is input.Amount from the request, not the
                            // actualAmount stored in step 1.
                            var response_TransferAlipayUser = await _userWithdrawalManager.TransferAlipayUser(existingWithdrawal, input.Payee, input.Account, input.Amount);
                            // Code 1 means Alipay accepted the transfer. The record then moves to
                            // the transferring state, and the method falls through to the common
                            // return.
                            if (response_TransferAlipayUser.Code == 1)//去转账成功
                            {
                                response.ResponseTransferAlipayUserCode = response_TransferAlipayUser.Code;
                                await _userWithdrawalManager.TransferringUserWithdrawal(existingWithdrawal);
                            }
                            else
                            {
                                response.ResponseTransferAlipayUserCode = response_TransferAlipayUser.Code;
                                // Any other code stores the provider's message and sub-code on the
                                // record and returns early without throwing, so the unit of work
                                // completes and keeps that failure state.
                                await _userWithdrawalManager.TransferFailedUserWithdrawal(existingWithdrawal, response_TransferAlipayUser.Message, response_TransferAlipayUser.SkSubCode);
                                return response;
                            }
                        }
                        else if (input.Payment == PaymentEnum.微信)
                        {
                            var existingWithdrawal = await _userWithdrawalRepository.FindAsync(x => !(x.TransferStatus == TransferStatusEnum.转账成功 || x.TransferStatus == TransferStatusEnum.正在打款) && x.AuditStatus == AuditStatusEnum.通过 && (x.UserId == input.UserId) && (x.Id == input.Id), true);
                            if (existingWithdrawal == null) { throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalIsEmpty); }
                            if (existingWithdrawal.UserWithdrawalNumber != input.UserWithdrawalNumber) { throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalCodeDoesNotMatch); }

                            // The payout uses the application the record was created under, not
                            // one taken from the request.
                            var application = await _applicationsRepository.GetAsync(existingWithdrawal.ApplicationId);
                            var applicationClient = await _applicationClientsRepository.FindAsync(x => x.ApplicationId == application.Id); ;
                            // The Openid comes from this user's login-provider row for that
                            // application. Because of the null-forgiving operators, a missing row
                            // or Openid throws NullReferenceException, which the catch turns into
                            // a UserFriendlyException.
                            var userLoginsProviderKeys = await GetUserLoginsProviderKeysByAppConfig(application, userModel.Id);

                            // As in the Alipay branch, input.Amount is the amount sent.
                            var response_TransferWxPayUser = await _userWithdrawalManager.TransferWxPayUser(existingWithdrawal, userLoginsProviderKeys!.Openid!, input.Amount);

                            if (response_TransferWxPayUser.Code == 1)//去转账成功 ,等待微信付款成功回调通知
                            {
                            }
                            else
                            {
                                // A WeChat failure code also goes into the field named for Alipay,
                                // because the response has only that one field.
                                response.ResponseTransferAlipayUserCode = response_TransferWxPayUser.Code;
                                await _userWithdrawalManager.TransferFailedUserWithdrawal(existingWithdrawal, response_TransferWxPayUser.Message, response_TransferWxPayUser.SkSubCode);
                                return response;
                            }
                        }
                        else
                        {
                            // Any Payment value other than these two is rejected.
                            throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalPaymentIsEmpty);
                        }
                    }
                    else
                    {
                        throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalStepIsEmpty);
                    }
                    // Reached after step 1 or after a step 2 transfer with code 1.
                    return response;
                }
                else
                {
                    // When the lock is not acquired, the method reports a busy error instead of
                    // continuing.
                    throw new UserFriendlyException(XTimeErrorCodes.NetworkBusyPleaseTryAgainLater);//网络繁忙，请稍后再试
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the UserFriendlyExceptions thrown above, is logged in
                // full and rethrown as a new UserFriendlyException that carries only its message.
                // The original is not attached as the inner exception.
                _logger.LogError(ex.ToString());
                throw new UserFriendlyException(ex.Message);
            }
        }


        /// <summary>
        /// 获取用户登录信息
        /// </summary>
        /// <param name="application"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public virtual async Task<UserLoginProvidersDto?> GetUserLoginsProviderKeysByAppConfig(Applications application, Guid userId)
        {
            // Logins are matched by comparing their LoginProvider with this client's Id as a
            // string.
            var applicationClient = await _applicationClientsRepository.FindAsync(x => x.ApplicationId == application.Id);
            _logger.LogInformation("UserId:{UserId}", userId);
            var userModel = await _identityUserRepository.FindAsync(userId);
            if (userModel != null)
            {
                _logger.LogInformation("userLogin查询");
                // Prefers the login made through this client; otherwise it takes the user's first
                // login, since the fallback condition matches every remaining login.
                var userLogin = userModel.Logins.FirstOrDefault(x => x.LoginProvider == applicationClient.Id.ToString()) ?? userModel.Logins.FirstOrDefault(x => x.LoginProvider != applicationClient.Id.ToString());
                if (userLogin != null)
                {

                    _logger.LogInformation("userLoginsProviderKeys查询:" + userLogin.ProviderKey);
                    // ProviderKey is parsed as the Guid Id of a UserLoginProviders row; a key that
                    // is not a Guid makes Guid.Parse throw FormatException.
                    var userLoginKeyModel = await _userLoginsProviderKeysRepository.FindAsync(x => x.Id == Guid.Parse(userLogin.ProviderKey));
                    // If the row belongs to another client, the row with the same UnionId under
                    // this client is loaded instead. Example: a user who logged in through client
                    // A and is paid through client B gets B's row, and so B's Openid.
                    if (userLoginKeyModel != null && userLoginKeyModel.ApplicationClientId != applicationClient.Id)
                    {
                        _logger.LogInformation($"loginProvider不同,userLoginsProviderKeys查询:{userLoginKeyModel.Id}");
                        userLoginKeyModel = await _userLoginsProviderKeysRepository.FindAsync(x => x.UnionId == userLoginKeyModel.UnionId && x.ApplicationClientId == applicationClient.Id);
                    }
                    // When neither lookup finds a row, null is passed to the mapper.
                    var dto = ObjectMapper.Map<UserLoginProviders, UserLoginProvidersDto>(userLoginKeyModel!);
                    return dto;
                }
            }
            // Returns null when the user is not found or has no logins.
            return null;
        }

        [RemoteService(false)]
        public virtual Task<WeChatPayBatchStatus> GetWeChatPayBatchStatus(string batchStatus)
        {
            // Matching is exact and case-sensitive. Null or any other text, such as "waiting",
            // maps to WAIT_PAY, and the result is returned as an already completed task.
            var status = batchStatus switch
            {
                ("WAIT_PAY") => WeChatPayBatchStatus.WAIT_PAY,
                ("ACCEPTED") => WeChatPayBatchStatus.ACCEPTED,
                ("PROCESSING") => WeChatPayBatchStatus.PROCESSING,
                ("FINISHED") => WeChatPayBatchStatus.FINISHED,
                ("CLOSED") => WeChatPayBatchStatus.CLOSED,
                _ => WeChatPayBatchStatus.WAIT_PAY,
            };
            return Task.FromResult(status);
        }

        /// <summary>
        /// 用户资金冻结解冻
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<UserCapitalAccountsMovableResponseDto> UserCapitalAccountsMovableFunctionAsync(UserCapitalAccountsMovableRequestDto input)
        {
            UserCapitalAccountsMovableResponseDto response = new();
            try
            {
                // The lock is taken before the balances are read, so a second freeze or unfreeze
                // of the user reads what the first one saved.
                var lockKey = $"{input.UserId}";//锁以用户id为主
                // This lock is keyed on the user id with a 20-second expiry, so freezes and
                // unfreezes of one user are serialized.
                await using var redLock = await _distributedLockFactory.CreateLockAsync(lockKey, TimeSpan.FromSeconds(20));
                var userModel = await _identityUserRepository.GetAsync(input.UserId, true);
                if (userModel == null)
                {

                    throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalUserIsEmpty);
                }
                var userExtends = await _userExtendsRepository.FindAsync(x => x.UserId == userModel.Id, true);
                if (userExtends == null)
                {
                    throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalUserWalletIsEmpty);
                }

                // The reads above run before this check, so without the lock a missing user or
                // wallet still reports its own error rather than the busy error.
                if (redLock.IsAcquired)
                {
                    // Freeze example: Balance 100, BalanceFrozen 0 and AmountPermitted 30 become
                    // 70 and 30, and the response returns 70.
                    if (input.UserCapitalAccountsMovable == UserCapitalAccountsMovableEnum.Frozen)
                    {
                        if (input.AmountPermitted > userExtends.Balance)
                        {
                            throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalInsufficientBalance);
                        }
                        if (userExtends.Balance >= input.AmountPermitted)
                        {
                            userExtends.Balance -= input.AmountPermitted;
                            userExtends.BalanceFrozen += input.AmountPermitted;
                            // autoSave true saves the change straight away, inside the method's
                            // unit of work.
                            await _userExtendsRepository.UpdateAsync(userExtends, autoSave: true);
                            response.UserCapitalAccountsAmountPermitted = userExtends.Balance;
                        }
                        else
                        {
                            throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalInsufficientBalance);
                        }

                    }
                    else if (input.UserCapitalAccountsMovable == UserCapitalAccountsMovableEnum.Movable)
                    {
                        // Unfreeze moves money back from BalanceFrozen; with 30 frozen, a request
                        // for 50 throws the insufficient-balance error.
                        if (input.AmountPermitted > userExtends.BalanceFrozen)
                        {
                            throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalInsufficientBalance);
                        }
                        if (userExtends.BalanceFrozen >= input.AmountPermitted)
                        {
                            userExtends.BalanceFrozen -= input.AmountPermitted;//冻结金额
                            userExtends.Balance += input.AmountPermitted;//可用余额
                            await _userExtendsRepository.UpdateAsync(userExtends, autoSave: true);
                            // In both branches the response carries the available Balance after
                            // the move.
                            response.UserCapitalAccountsAmountPermitted = userExtends.Balance;
                        }
                        else
                        {
                            throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalInsufficientBalance);
                        }
                    }
                    else
                    {
                        // Any other enum value is rejected with the insufficient-balance code.
                        throw new UserFriendlyException(XTimeErrorCodes.UserWithdrawalInsufficientBalance);
                    }
                    return response;
                }
                else
                {
                    throw new UserFriendlyException(XTimeErrorCodes.NetworkBusyPleaseTryAgainLater);//网络繁忙，请稍后再试
                }
            }

            catch (Exception ex)
            {
                // As in the withdrawal method, every failure, the busy error included, is logged
                // and rethrown with only its message.
                _logger.LogError(ex.ToString());
                throw new UserFriendlyException(ex.Message);
            }
        }
    }
}
