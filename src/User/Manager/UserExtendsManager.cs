using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// A user's money in the shop.
/// </summary>
public class UserExtendsManager : DomainService
{
    public Task<UserExtends> CreateAsync(Guid userId) => Task.FromResult(new UserExtends { UserId = userId, CreationTime = DateTime.Now });

    /// <summary>
    /// Adds to the capital: its frozen part to the frozen balance, the rest to the withdrawable balance.
    /// </summary>
    public Task AddCapitalAsync(UserExtends userExtends, decimal capital, decimal frozenCapital)
    {
        userExtends.Balance += capital - frozenCapital;
        userExtends.BalanceFrozen += frozenCapital;
        return Task.CompletedTask;
    }
}
