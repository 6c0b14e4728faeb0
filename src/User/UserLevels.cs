using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A member level of an app.
/// </summary>
public class UserLevels : AggregateRoot<Guid>
{
    public Guid AppId { get; set; }

    public string Name { get; set; }

    public ShopUserLevelType Type { get; set; }

    public Status Status { get; set; }
}
