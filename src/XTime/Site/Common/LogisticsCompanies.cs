using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Common;

/// <summary>
/// A courier, known to the mall and the tracking service by its code.
/// </summary>
public class LogisticsCompanies : AggregateRoot<Guid>
{
    public string Name { get; set; }

    public string Code { get; set; }

    public int Sort { get; set; }
}
