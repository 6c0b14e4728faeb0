namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// The direction of a capital account movement.
/// </summary>
public enum CapitalType
{
    Usable = 1,
    Into = 2
}
