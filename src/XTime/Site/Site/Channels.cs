using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Site;

/// <summary>
/// A sales channel of a site, known by its code.
/// </summary>
public class Channels : AggregateRoot<Guid>
{
    public Guid SiteId { get; set; }

    public string Code { get; set; }

    /// <summary>The device the channel belongs to.</summary>
    public long? EuipmentId { get; set; }

    /// <summary>SiteId under the admin list's name (computed column).</summary>
    public Guid SitesId { get; set; }
}
