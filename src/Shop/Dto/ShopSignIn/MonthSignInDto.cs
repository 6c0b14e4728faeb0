using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;

/// <summary>
/// The current user's sign-ins in SignTime's month.
/// </summary>
public class GetMonthSignInRequestDto
{
    public string SiteCode { get; set; }

    public DateTime SignTime { get; set; }
}

/// <summary>
/// A signed day (yyyy-MM-dd) and how it was signed.
/// </summary>
public class GetMonthSignInResponseDto
{
    public string SignTime { get; set; }

    public SignInType Type { get; set; }
}
