namespace QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;

/// <summary>
/// A missed past day to sign with one of the current user's supplement cards.
/// </summary>
public class SupplementSignInRequestDto
{
    public string SiteCode { get; set; }

    public DateTime SignTime { get; set; }
}

/// <summary>
/// Whether the day was signed.
/// </summary>
public class SupplementSignInResponseDto
{
    public bool Result { get; set; }
}
