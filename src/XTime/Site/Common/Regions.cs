using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Common;

/// <summary>
/// A province, city or county, by the number that addresses keep. The LinkedMall service holds its repository.
/// </summary>
public class Regions : AggregateRoot<int>
{

    public string Name { get; set; }
}
