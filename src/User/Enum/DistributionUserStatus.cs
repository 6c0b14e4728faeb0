namespace QuaviNia.XTime.Shop.User.Enum;

/// <summary>
/// Whether a salesperson may sell for the shop.
/// </summary>
public enum DistributionUserStatus
{
    Disabled = 0,

    Enabled = 1
}

/// <summary>
/// Where the shop's review of a salesperson stands.
/// </summary>
public enum DistributionUserReviewStatus
{
    Pending = 0,

    Approved = 1,

    Rejected = 2
}
