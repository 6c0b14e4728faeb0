namespace QuaviNia.XTime.Shop.Marketing.Config;

/// <summary>
/// A card distributor level's rules, kept as JSON on the level: the commission per layer, the bonus, and the condition to reach it.
/// </summary>
public class DistributionLevelConfig
{
    public List<DistributionLevelCommissionConfig> CommissionConfigList { get; set; } = new();

    public decimal Bonus { get; set; }

    public DistributionLevelCondition Condition { get; set; } = new();
}

public class DistributionLevelCommissionConfig
{
    public int Layer { get; set; }

    public decimal Percent { get; set; }
}

public class DistributionLevelCondition
{
    public int DistributionCount { get; set; }
}
