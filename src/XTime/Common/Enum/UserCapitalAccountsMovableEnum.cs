namespace QuaviNia.XTime.Common.Enum;

/// <summary>
/// Frozen moves balance into the frozen part, Movable moves it back.
/// </summary>
public enum UserCapitalAccountsMovableEnum
{
    Frozen = 1,
    Movable = 2
}
