namespace QuaviNia.XTime.Site;

/// <summary>
/// Whether a user is a salesperson.
/// </summary>
public enum DistributionStatus
{
    Distribution = 1
}
