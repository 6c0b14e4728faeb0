namespace QuaviNia.XTime.Shop.Shop.Dto.ShopDistribution;

/// <summary>
/// The result of a commission settlement run.
/// </summary>
public class ShopDistributionCommissionCalcResultDto
{
}

/// <summary>
/// A page of a site's finished, paid orders whose finish time falls in [BeginSearchTime, EndSearchTime).
/// </summary>
public class ShopCommissionCalcPageRequestDto
{
    public string SiteCode { get; set; }

    /// <summary>
    /// 1-based.
    /// </summary>
    public int PageIndex { get; set; }

    public int PageSize { get; set; }

    public DateTime BeginSearchTime { get; set; }

    public DateTime EndSearchTime { get; set; }
}

/// <summary>
/// One salesperson's summed commission.
/// </summary>
public class ShopDistributionCommissionInitDto
{
    public Guid UserId { get; set; }

    public decimal Commission { get; set; }
}
