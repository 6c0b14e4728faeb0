using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes a card holder's statistics row for a card; the caller saves.
/// </summary>
public class EquityCardUserStatisticsInfoManager : DomainService
{
    private readonly IUsersRepository _usersRepository;

    public EquityCardUserStatisticsInfoManager(IUsersRepository usersRepository)
    {
        _usersRepository = usersRepository;
    }

    public async Task<EquityCardUserStatisticsInfo> CreateAsync(string siteCode, Guid userId, Guid equityCardId, int totalInvitedCount,
        int totalSuccessInvitedCount, decimal totalCommission, decimal totalInvitedBonus, decimal totalLevelBonus, decimal totalIncome)
    {
        var user = await _usersRepository.FindAsync(userId).ConfigureAwait(false);
        return new EquityCardUserStatisticsInfo
        {
            SiteCode = siteCode,
            UserId = userId,
            EquityCardId = equityCardId,
            UserName = user?.Name,
            UserPhone = user?.PhoneNumber,
            TotalInvitedCount = totalInvitedCount,
            TotalSuccessInvitedCount = totalSuccessInvitedCount,
            TotalCommission = totalCommission,
            TotalInvitedBonus = totalInvitedBonus,
            TotalLevelBonus = totalLevelBonus,
            TotalIncome = totalIncome,
            CreateDate = DateTime.Now
        };
    }
}

/// <summary>
/// Makes the level row a card holder reaches on a site; the caller saves.
/// </summary>
public class EquityCardDistributionUserLevelsManager : DomainService
{
    public Task<EquityCardDistributionUserLevels> CreateAsync(string siteCode, Guid userId, Guid distributionLevelId) =>
        Task.FromResult(new EquityCardDistributionUserLevels { SiteCode = siteCode, UserId = userId, DistributionLevelId = distributionLevelId });
}

/// <summary>
/// The earnings of an inviter on a card record, as the distribution settlement writes them.
/// </summary>
public class EquityCardRecordStatisticsInfoManager : DomainService
{
}
