namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// The kind of change in a capital account bill row.
/// </summary>
public enum CapitalChanngeType
{
    Income = 1
}
