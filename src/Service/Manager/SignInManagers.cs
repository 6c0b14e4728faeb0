using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Shop;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Service.Manager;

/// <summary>
/// Makes a sign-in of a user for a day; the caller saves.
/// </summary>
public class SignInManager : DomainService
{
    public Task<SignIn> CreateAsync(string siteCode, Guid userId, SignInType type, DateTime createTime) =>
        Task.FromResult(new SignIn { SiteCode = siteCode, UserId = userId, Type = type, CreateTime = createTime });
}

/// <summary>
/// Makes a sign-in's prize (a supplement card is made unused) and uses a card up; the caller saves.
/// </summary>
public class SignInPrizeManager : DomainService
{
    public Task<SignInPrize> CreateAsync(string siteCode, Guid signInId, Guid userId, Guid ruleId, SignInPrizeType prizeType, int count, bool isUsed = true) =>
        Task.FromResult(new SignInPrize { SiteCode = siteCode, SignInId = signInId, UserId = userId, RuleId = ruleId, PrizeType = prizeType, Count = count, IsUsed = isUsed });

    public Task UpdateIsUsedAsync(SignInPrize prize, bool isUsed)
    {
        prize.IsUsed = isUsed;
        return Task.CompletedTask;
    }
}

/// <summary>
/// Makes a sign-in rule; the caller saves.
/// </summary>
public class SignInRulesManager : DomainService
{
    public Task<SignInRules> CreateAsync(string siteCode, string name, string synopsis, int days, string signInPrizeConfig, int sort, bool isLoop) =>
        Task.FromResult(new SignInRules { SiteCode = siteCode, Name = name, Synopsis = synopsis, Days = days, SignInPrizeConfig = signInPrizeConfig, Sort = sort, IsLoop = isLoop });
}
