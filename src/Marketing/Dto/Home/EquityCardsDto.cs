namespace QuaviNia.XTime.Shop.Marketing.Dto.Home;

/// <summary>
/// A card with its site's name and its Config (extra information and distribution shares).
/// </summary>
public class EquityCardsDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string SiteName { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public int Status { get; set; }

    public int Stock { get; set; }

    public new int GetType { get; set; }

    public decimal Price { get; set; }

    public int TotalPayCount { get; set; }

    public decimal TotalPayMoney { get; set; }

    public int TotalPoints { get; set; }

    public int LimitCount { get; set; }

    public int ValidityType { get; set; }

    public int TimeUnit { get; set; }

    public int ValidityCount { get; set; }

    public DateTime? ValidityStartTime { get; set; }

    public DateTime? ValidityEndTime { get; set; }

    public string TargetUrl { get; set; }

    public string Synopsis { get; set; }

    public string BackGroundImage { get; set; }

    public int BackGroundType { get; set; }

    public string BackGroundColor { get; set; }

    public bool IsCanShared { get; set; }

    public bool IsDistribution { get; set; }

    public int Sort { get; set; }

    public EquityCardConfigDto Config { get; set; }
}
