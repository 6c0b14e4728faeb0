using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Config;

/// <summary>
/// The prizes of a sign-in rule, kept as JSON on the rule.
/// </summary>
public class SignInPrizeConfig
{
    public List<SignInPrizeItem> SignInPrizes { get; set; } = new();
}

/// <summary>
/// One prize: the points given, or the number of supplement cards.
/// </summary>
public class SignInPrizeItem
{
    public SignInPrizeType Prize { get; set; }

    public int Count { get; set; }
}
