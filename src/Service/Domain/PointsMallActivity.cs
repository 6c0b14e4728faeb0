using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// A points-mall activity of a site: goods exchanged for points (and money) between StartTime and EndTime, at most
/// LimitCount each; revoked by its status.
/// </summary>
public class PointsMallActivity : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public bool IsDirectBuy { get; set; }

    public int LimitCount { get; set; }

    public XTime.Enum.Status Status { get; set; }

    public DateTime CreateTime { get; set; }
}
