namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// A card distributor level; Config is its rules as JSON.
/// </summary>
public class EquityCardDistributionLevelDto
{
    public Guid Id { get; set; }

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
