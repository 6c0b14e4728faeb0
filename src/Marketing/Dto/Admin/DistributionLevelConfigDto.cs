namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A card distributor level's rules as given: the commission per layer, the bonus, and the condition to reach it.
/// </summary>
public class DistributionLevelConfigDto
{
    public List<DistributionLevelCommissionConfigDto> CommissionConfigList { get; set; } = new();

    public decimal Bonus { get; set; }

    public DistributionLevelConditionDto Condition { get; set; } = new();
}

public class DistributionLevelCommissionConfigDto
{
    public int Layer { get; set; }

    public decimal Percent { get; set; }
}

public class DistributionLevelConditionDto
{
    public int DistributionCount { get; set; }
}
