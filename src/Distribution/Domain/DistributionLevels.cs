using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A distribution level of a site with its card look; Config holds the level's rules as JSON. One level is the default.
/// </summary>
public class DistributionLevels : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public bool IsDefault { get; set; }

    public string ICO { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public string Config { get; set; }

    public int Sort { get; set; }

    public Status Status { get; set; }
}
