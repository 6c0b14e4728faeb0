namespace QuaviNia.XTime.Common.Enum;

/// <summary>
/// The audit result that a payout requires.
/// </summary>
public enum AuditStatusEnum
{
    通过 = 1
}
