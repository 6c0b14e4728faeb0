using QuaviNia.XTime.Shop.Config;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;

/// <summary>
/// A sign-in rule: after Days signed in a row (every Days when it loops) the prizes of its SignInPrizeConfig.
/// </summary>
public class SignInRules
{
    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int Days { get; set; }

    public SignInPrizeConfig SignInPrizeConfig { get; set; }

    public int Sort { get; set; }

    public bool IsLoop { get; set; }
}

/// <summary>
/// A saved sign-in rule.
/// </summary>
public class GetSignInRulesResponseDto : SignInRules
{
    public Guid Id { get; set; }
}

/// <summary>
/// The rules that replace all saved ones.
/// </summary>
public class SignInRulesRequestDto
{
    public string SiteCode { get; set; }

    public List<SignInRules> SignInRules { get; set; }
}

/// <summary>
/// Whether the rules were saved.
/// </summary>
public class SignInRulesResponseDto
{
    public bool Result { get; set; }
}
