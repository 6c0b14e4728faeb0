using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Domain.Users;

/// <summary>
/// A shop user; the shop's own data about a signed-in account.
/// </summary>
public class Users : AggregateRoot<Guid>
{
    public string Name { get; set; }

    public string PhoneNumber { get; set; }

    protected Users()
    {
    }

    public Users(Guid id) : base(id)
    {
    }
}
