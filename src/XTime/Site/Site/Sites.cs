using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Site;

/// <summary>
/// A site (a storefront of the shop), known by its code.
/// </summary>
public class Sites : AggregateRoot<Guid>
{
    public string Code { get; set; }

    public string Name { get; set; }

    /// <summary>Whether the site's devices share one mall; null for a site without devices.</summary>
    public bool? UseSharingMall { get; set; }

    /// <summary>The channel the site's orders come in on.</summary>
    public string Channel { get; set; }
}
