using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A bill row of a user's capital account: one movement with the capital before and after it.
/// </summary>
public class UserCapitalAccounts : AggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public CapitalType Type { get; set; }

    public CapitalChanngeType ChanngeType { get; set; }

    public UserCapitalAccountMovableType MovableType { get; set; }

    public decimal AddCapital { get; set; }

    public decimal OldCapital { get; set; }

    public decimal NewCapital { get; set; }

    public decimal FrozenCapital { get; set; }

    public string Synopsis { get; set; }

    public DateTime CreateTime { get; set; }
}
