using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Site;

/// <summary>
/// A site (a storefront of the shop), known by its code.
/// </summary>
public class Sites : AggregateRoot<Guid>
{
    public string Code { get; set; }
}
