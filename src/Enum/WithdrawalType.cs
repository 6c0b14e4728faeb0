namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// What a withdrawal draws on.
/// </summary>
public enum WithdrawalType
{
    Commission = 1,
    Balance = 2
}
