namespace QuaviNia.XTime.Shop.Distribution.Dto;

/// <summary>
/// Makes the signed-in user a salesperson of a site.
/// </summary>
public class DistributionGroupUserCreateRequestDto
{
    public string SiteCode { get; set; }
}
