using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Domain.Users;

/// <summary>
/// A shop user; the shop's own data about a signed-in account.
/// </summary>
public class Users : AggregateRoot<Guid>
{
    public string Name { get; set; }

    public string PhoneNumber { get; set; }

    /// <summary>The salesperson the user was first bound to; empty for none.</summary>
    public Guid FirstDistributionUserId { get; set; }

    public int SubordinateNumber { get; set; }

    public decimal CommissionableMoney { get; set; }

    protected Users()
    {
    }

    public Users(Guid id) : base(id)
    {
    }

    /// <summary>Name under the admin list's name (computed column).</summary>
    public string NickName { get; set; }

    /// <summary>PhoneNumber under the admin list's name (computed column).</summary>
    public string Mobile { get; set; }

    public UserProfile UserProfile { get; set; } = new();
}
