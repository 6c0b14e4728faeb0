namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// The signed-in user's card distributor level, then the higher levels, with what one more invitation earns.
/// </summary>
public class EquityCardUserLevelDetailInfoDto
{
    public List<EquityCardUserLevelDetailDto> EquityCardUserLevelDetailList { get; set; }
}

public class EquityCardUserLevelDetailDto
{
    public Guid DistributionLevelId { get; set; }

    public string DistributionLevelName { get; set; }

    public string DistributionLevelSynopsis { get; set; }

    public string ICO { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public int InvitedCount { get; set; }

    public int NeedThisCount { get; set; }

    public int NeedCount { get; set; }

    public bool IsUpGrade { get; set; }

    public bool IsRandom { get; set; }

    public decimal Money { get; set; }
}
