namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Whether a settlement of commissions went through.
/// </summary>
public enum ShopDistributionCommissionCalcStatus
{
    Fail = 0,

    Success = 1
}
