namespace QuaviNia.XTime.Shop;

/// <summary>
/// The names of the shop's settings (read through ISettingManager).
/// </summary>
public static class AppSettingNames
{
    /// <summary>The commission tiers of referred orders, "first,second" (for example "3,1").</summary>
    public const string WechatDistributionLevelNumber = "WechatDistributionLevelNumber";
}
