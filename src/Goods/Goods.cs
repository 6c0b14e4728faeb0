using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A product of a site's channel; it is sold through its SKUs.
/// </summary>
public class Goods : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// 1 is on sale.
    /// </summary>
    public int Status { get; set; }
}
