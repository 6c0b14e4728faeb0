using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A team of salespeople on a site, listed by Sort (highest first).
/// </summary>
public class DistributionGroups : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string Code { get; set; }

    public int Sort { get; set; }

    public Status Status { get; set; }
}
