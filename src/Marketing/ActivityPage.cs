using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// An activity landing page of a tenant's site channel: its name, picture, synopsis, code and page Config
/// (JSON), in the order of Sort.
/// </summary>
public class ActivityPage : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Name { get; set; }

    public string Thumb { get; set; }

    public string Synopsis { get; set; }

    public string Code { get; set; }

    public string Config { get; set; }

    public int Status { get; set; }

    public int Type { get; set; }

    public int Sort { get; set; }
}
