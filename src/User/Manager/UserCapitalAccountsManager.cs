using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// The bill rows of users' capital accounts.
/// </summary>
public class UserCapitalAccountsManager : DomainService
{
    /// <summary>
    /// Makes, unsaved, the bill row of one movement.
    /// </summary>
    public Task<UserCapitalAccounts> CreateAsync(Guid userId, string siteCode, CapitalType type, CapitalChanngeType channgeType, UserCapitalAccountMovableType movableType, decimal addCapital, decimal oldCapital, decimal newCapital, decimal frozenCapital, string synopsis) =>
        Task.FromResult(new UserCapitalAccounts
        {
            UserId = userId,
            SiteCode = siteCode,
            Type = type,
            ChanngeType = channgeType,
            MovableType = movableType,
            AddCapital = addCapital,
            OldCapital = oldCapital,
            NewCapital = newCapital,
            FrozenCapital = frozenCapital,
            Synopsis = synopsis,
            CreateTime = DateTime.Now
        });
}
