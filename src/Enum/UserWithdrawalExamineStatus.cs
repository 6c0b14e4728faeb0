namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// An admin's decision on a withdrawal request: approve or reject.
/// </summary>
public enum UserWithdrawalExamineStatus
{
    Yes = 1,
    No = 2
}
