using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A user's money in the shop. Two models stand side by side: Balance and BalanceFrozen (payouts, freezing)
/// and Capital with its non-withdrawable part CapitalNonWithdrawal (commission income, withdrawal requests).
/// </summary>
public class UserExtends : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public decimal Balance { get; set; }

    public decimal BalanceFrozen { get; set; }

    public decimal Capital { get; set; }

    public decimal CapitalNonWithdrawal { get; set; }

    public string Avatar { get; set; }
}
