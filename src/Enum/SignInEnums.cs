namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// How a day was signed: on the day, or later with a supplement card.
/// </summary>
public enum SignInType
{
    NormalSign = 1,

    SupplementSign = 2
}

/// <summary>
/// What a sign-in rule gives.
/// </summary>
public enum SignInPrizeType
{
    Points = 1,

    SupplementCard = 2
}
