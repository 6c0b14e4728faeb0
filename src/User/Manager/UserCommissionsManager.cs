using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// A user's commission per site.
/// </summary>
public class UserCommissionsManager : DomainService
{
    private readonly IUserCommissionsRepository _userCommissionsRepository;

    public UserCommissionsManager(IUserCommissionsRepository userCommissionsRepository)
    {
        _userCommissionsRepository = userCommissionsRepository;
    }

    public Task<UserCommissions> GetByUserIdSiteCodeAsync(Guid userId, string siteCode) =>
        _userCommissionsRepository.FindAsync(x => x.UserId == userId && x.SiteCode == siteCode);

    /// <summary>
    /// Adds the amount (negative to take it off) to the commission pending settlement; the caller saves.
    /// </summary>
    public Task<UserCommissions> UpdatePendingSettlementNoSaveAsync(UserCommissions userCommissions, decimal amount)
    {
        userCommissions.PendingSettlement += amount;
        return Task.FromResult(userCommissions);
    }

    /// <summary>
    /// Adds the amount (negative to take it off) to the commission settled so far; the caller saves.
    /// </summary>
    public Task<UserCommissions> UpdateTotalNoSaveAsync(UserCommissions userCommissions, decimal amount)
    {
        userCommissions.TotalEarnings += amount;
        return Task.FromResult(userCommissions);
    }

    /// <summary>
    /// A new commission row of the user on the site; the caller saves.
    /// </summary>
    public Task<UserCommissions> CreateNoSaveAsync(Guid userId, string siteCode, decimal totalEarnings, decimal pendingSettlement, decimal withdrawCash, decimal pendingAuditingWithdraw) =>
        Task.FromResult(new UserCommissions
        {
            UserId = userId,
            SiteCode = siteCode,
            TotalEarnings = totalEarnings,
            PendingSettlement = pendingSettlement,
            WithdrawCash = withdrawCash,
            PendingAuditingWithdraw = pendingAuditingWithdraw
        });

    /// <summary>
    /// Adds the amount (negative to take it off) to the part pending withdrawal review; the caller saves.
    /// </summary>
    public Task UpdatePendingAuditingWithdrawNoSaveAsync(UserCommissions userCommissions, decimal amount)
    {
        userCommissions.PendingAuditingWithdraw += amount;
        return Task.CompletedTask;
    }

    public Task UpdateAsync(UserCommissions userCommissions) => _userCommissionsRepository.UpdateAsync(userCommissions, autoSave: true);

    public Task UpdateManyAsync(IEnumerable<UserCommissions> userCommissions) => _userCommissionsRepository.UpdateManyAsync(userCommissions, autoSave: true);
}
