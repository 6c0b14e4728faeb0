namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// One of the user's addresses, as GetUserAddressesAsync returns it.
/// </summary>
public class UserAddressesDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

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
