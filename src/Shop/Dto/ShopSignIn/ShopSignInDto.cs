using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;

/// <summary>
/// Today's sign-in of the current user on a site.
/// </summary>
public class ShopSignInRequestDto
{
    public string SiteCode { get; set; }
}

/// <summary>
/// A prize today's sign-in won: points, or one supplement card.
/// </summary>
public class ShopSignInResponseDto
{
    public Guid RuleId { get; set; }

    public SignInPrizeType PrizeType { get; set; }

    public int Count { get; set; }
}

/// <summary>
/// The current user's unused supplement cards, the rules, the days signed in a row and whether today is signed.
/// </summary>
public class GetSignInfoResponseDto
{
    public int SupplementCards { get; set; }

    public List<SignInRules> SignInRules { get; set; }

    public int ContinueCount { get; set; }

    public bool IsSign { get; set; }
}
