/*
 * A page request for a user's addresses on a site, and the row each page holds; UserAddressesDto
 * extends that row with the site and owner.
 */
namespace QuaviNia.XTime.Shop.User.Dto;

public class UserAddressesPageRequestDto
{
    public string SiteCode { get; set; }

    /// <summary>
    /// 1-based.
    /// </summary>
    public int PageIndex { get; set; }

    public int PageSize { get; set; }

    /// <summary>
    /// True lists only the default address; false or none lists all.
    /// </summary>
    public bool? IsDefault { get; set; }
}

/// <summary>
/// Has no site or user fields, so a row alone does not tell whose address it is.
/// </summary>
public class UserAddressesPageResponseDto
{
    public Guid Id { get; set; }

    public int ProvinceId { get; set; }

    public string ProvinceName { get; set; }

    public int CityId { get; set; }

    public string CityName { get; set; }

    public int CountyId { get; set; }

    public string CountyName { get; set; }

    public string Address { get; set; }

    public string UserName { get; set; }

    public string Mobile { get; set; }

    public bool IsDefault { get; set; }
}
