namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// One of the user's addresses, as GetUserAddressesAsync returns it: the page's fields with its site and owner.
/// </summary>
public class UserAddressesDto : UserAddressesPageResponseDto
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }
}
