using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A card distributor level of a site; Config holds its commission rules and the condition to reach it as JSON.
/// </summary>
public class EquityCardDistributionLevels : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ICO { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public bool IsDefault { get; set; }

    public int Sort { get; set; }

    public string Config { get; set; }
}
