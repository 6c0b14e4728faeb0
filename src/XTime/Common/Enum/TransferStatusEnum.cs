namespace QuaviNia.XTime.Common.Enum;

/// <summary>
/// Where a withdrawal's payout transfer stands.
/// </summary>
public enum TransferStatusEnum
{
    正在打款 = 1,
    转账成功 = 2,
    转账失败 = 3
}
