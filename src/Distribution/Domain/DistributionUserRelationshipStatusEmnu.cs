namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// Whether an invitation link holds.
/// </summary>
public enum DistributionUserRelationshipStatusEmnu
{
    Invalid = 0,

    Normal = 1
}
