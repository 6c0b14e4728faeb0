using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// One change of a user's points on a site: the points added (negative when spent) and the balance after it.
/// </summary>
public class UserPoints : AggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public UserPointType Type { get; set; }

    public int AddPoints { get; set; }

    public int NewPoints { get; set; }

    public DateTime CreateTime { get; set; }
}
