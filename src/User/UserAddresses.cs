using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A user's shipping address on a site; at most one of a user's addresses is meant to be the default.
/// </summary>
public class UserAddresses : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public int ProvinceId { get; set; }

    public string ProvinceName { get; set; }

    public int CityId { get; set; }

    public string CityName { get; set; }

    public int CountyId { get; set; }

    public string CountyName { get; set; }

    public string Address { get; set; }

    public string UserName { get; set; }

    public string Mobile { get; set; }

    public bool IsDefault { get; set; }

    protected UserAddresses()
    {
    }

    public UserAddresses(Guid id) : base(id)
    {
    }
}
