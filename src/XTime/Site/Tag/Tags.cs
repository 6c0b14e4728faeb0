using QuaviNia.XTime.Site.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Tag;

/// <summary>
/// A tag of the Site module, by kind.
/// </summary>
public class Tags : AggregateRoot<Guid>
{
    public string Name { get; set; }

    public TagType Type { get; set; }
}
