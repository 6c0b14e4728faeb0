namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// The card distributor level a user has reached on a site.
/// </summary>
public class EquityCardDistributionUserLevelsDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public Guid DistributionLevelId { get; set; }
}
