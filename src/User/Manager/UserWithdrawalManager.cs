/*
 * Manages withdrawal records from creation to payout. CreateAsync saves a pending balance
 * withdrawal at once, while CreateNoSaveAsync builds a client-bound request for the current user
 * and leaves saving to the caller. The status and transfer-state methods only set fields in
 * memory, so the caller must save afterwards. Both transfer methods hand the payout to
 * ITransferClient with the withdrawal number as the order number, so that number must be set
 * before either one is called.
 */
using Payments.Transfer;
using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Site.Application;
using Volo.Abp.Domain.Services;
using Volo.Abp.Users;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// Withdrawals: making the records, their review status, and paying them out through Alipay or WeChat Pay.
/// </summary>
public class UserWithdrawalManager : DomainService
{
    private readonly IUserWithdrawalRepository _userWithdrawalRepository;
    private readonly IApplicationClientsRepository _applicationClientsRepository;
    private readonly ICurrentUser _currentUser;
    private readonly ITransferClient _transferClient;

    public UserWithdrawalManager(IUserWithdrawalRepository userWithdrawalRepository, IApplicationClientsRepository applicationClientsRepository, ICurrentUser currentUser, ITransferClient transferClient)
    {
        _userWithdrawalRepository = userWithdrawalRepository;
        _applicationClientsRepository = applicationClientsRepository;
        _currentUser = currentUser;
        _transferClient = transferClient;
    }

    /// <summary>
    /// Records and saves a balance withdrawal of the user with its fee, under a new withdrawal number.
    /// </summary>
    public async Task<UserWithdrawal> CreateAsync(Guid userId, decimal amount, decimal actualAmount, decimal chargeAmount, decimal feeRate, int transactionDays)
    {
        // Only this path sets TransactionDays and the fee fields. The record starts as
        // PendingAuditing with the Balance type, and it has no client, application or site.
        var userWithdrawal = new UserWithdrawal(Guid.NewGuid())
        {
            UserId = userId,
            Capital = amount,
            ActualAmount = actualAmount,
            ChargeAmount = chargeAmount,
            FeeRate = feeRate,
            TransactionDays = transactionDays,
            Status = UserWithdrawalStatus.PendingAuditing,
            Type = WithdrawalType.Balance,
            UserWithdrawalNumber = NewWithdrawalNumber()
        };
        // autoSave makes the repository save at once, so the returned record is already stored.
        return await _userWithdrawalRepository.InsertAsync(userWithdrawal, autoSave: true);
    }

    /// <summary>
    /// Makes, unsaved, the current user's withdrawal request through an application client; the client's
    /// application is the one a WeChat payout goes through.
    /// </summary>
    public async Task<UserWithdrawal> CreateNoSaveAsync(Guid clientId, string siteCode, decimal amount, UserWithdrawalStatus status, string synopsis, AuditStatusEnum? auditStatus, TransferStatusEnum? transferStatus, string userWithdrawalNumber, string failReason, string failSubCode, WithdrawalType type)
    {
        // If no client has this id, the request is still built, with ApplicationId falling back to
        // Guid.Empty.
        var applicationClient = await _applicationClientsRepository.FindAsync(x => x.Id == clientId);
        return new UserWithdrawal(Guid.NewGuid())
        {
            UserId = _currentUser.Id!.Value,
            ClientId = clientId,
            ApplicationId = applicationClient?.ApplicationId ?? Guid.Empty,
            SiteCode = siteCode,
            Capital = amount,
            Status = status,
            Synopsis = synopsis,
            AuditStatus = auditStatus,
            TransferStatus = transferStatus,
            UserWithdrawalNumber = userWithdrawalNumber ?? NewWithdrawalNumber(),
            FailReason = failReason,
            FailSubCode = failSubCode,
            Type = type
        };
    }

    /// <summary>
    /// ABP's GetAsync throws EntityNotFoundException when no withdrawal has this id.
    /// </summary>
    public Task<UserWithdrawal> GetAsync(Guid id) => _userWithdrawalRepository.GetAsync(id);

    /// <summary>
    /// Sets the status in memory only; nothing is saved here.
    /// </summary>
    public Task UpdateStatus(UserWithdrawal userWithdrawal, UserWithdrawalStatus status)
    {
        userWithdrawal.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The amount is passed in separately from the record's Capital, so the caller decides what is
    /// paid out; the withdrawal number goes out as OrderNo.
    /// </summary>
    public Task<TransferResult> TransferAlipayUser(UserWithdrawal userWithdrawal, string payee, string account, decimal amount) =>
        _transferClient.TransferAsync(new TransferRequest { Channel = "Alipay", OrderNo = userWithdrawal.UserWithdrawalNumber, Payee = payee, Account = account, Amount = amount });

    /// <summary>
    /// WeChat Pay is sent only the openid as the account, so no payee name goes with it.
    /// </summary>
    public Task<TransferResult> TransferWxPayUser(UserWithdrawal userWithdrawal, string openid, decimal amount) =>
        _transferClient.TransferAsync(new TransferRequest { Channel = "WeChatPay", OrderNo = userWithdrawal.UserWithdrawalNumber, Account = openid, Amount = amount });

    public Task TransferringUserWithdrawal(UserWithdrawal userWithdrawal)
    {
        userWithdrawal.TransferStatus = TransferStatusEnum.正在打款;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Records the channel's message and sub-code along with the 转账失败 state; nothing is saved here.
    /// </summary>
    public Task TransferFailedUserWithdrawal(UserWithdrawal userWithdrawal, string message, string subCode)
    {
        userWithdrawal.TransferStatus = TransferStatusEnum.转账失败;
        userWithdrawal.FailReason = message;
        userWithdrawal.FailSubCode = subCode;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The number is W, then the local time as yyyyMMddHHmmss, then a random number from 100000 to
    /// 999999, so every number is 21 characters long. Two numbers made within the same second
    /// differ only in those last six digits.
    /// </summary>
    private static string NewWithdrawalNumber() => $"W{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100000, 1000000)}";
}
