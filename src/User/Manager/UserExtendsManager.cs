using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// A user's money in the shop.
/// </summary>
public class UserExtendsManager : DomainService
{
    public Task<UserExtends> CreateAsync(Guid userId) => Task.FromResult(new UserExtends { UserId = userId, CreationTime = DateTime.Now });

    /// <summary>
    /// Adds to the capital; the frozen part of it also counts as not withdrawable.
    /// </summary>
    public Task AddCapitalAsync(UserExtends userExtends, decimal capital, decimal frozenCapital)
    {
        userExtends.Capital += capital;
        userExtends.CapitalNonWithdrawal += frozenCapital;
        return Task.CompletedTask;
    }
}
