namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// The fields of an address that the user edits.
/// </summary>
public class UserAddressesUpdateRequestDto
{
    public int ProvinceId { get; set; }

    public string ProvinceName { get; set; }

    public int CityId { get; set; }

    public string CityName { get; set; }

    public int CountyId { get; set; }

    public string CountyName { get; set; }

    public string Address { get; set; }

    public string UserName { get; set; }

    public string Mobile { get; set; }

    /// <summary>
    /// True makes this the default address and clears the flag on the user's other addresses.
    /// </summary>
    public bool IsDefault { get; set; }
}

/// <summary>
/// A new address: the edited fields and the site it belongs to.
/// </summary>
public class UserAddressesCreateRequestDto : UserAddressesUpdateRequestDto
{
    public string SiteCode { get; set; }
}

/// <summary>
/// The answer's data to a create, update or delete; the status tells the outcome.
/// </summary>
public class UserAddressesCreateUpdateResponseDto
{
}
