namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Where a withdrawal request stands in the admin review.
/// </summary>
public enum UserWithdrawalStatus
{
    PendingAuditing = 1,
    Reviewed = 2
}
