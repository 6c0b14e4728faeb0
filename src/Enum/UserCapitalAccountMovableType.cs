namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Why capital moves: a withdrawal or a distribution commission.
/// </summary>
public enum UserCapitalAccountMovableType
{
    Withdrawal = 1,
    Brokerage = 2
}
