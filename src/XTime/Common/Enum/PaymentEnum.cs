namespace QuaviNia.XTime.Common.Enum;

/// <summary>
/// The channel a withdrawal is paid out through.
/// </summary>
public enum PaymentEnum
{
    支付宝 = 1,
    微信 = 2
}
