using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A page of card distributor levels, by site and by a keyword in the name or synopsis.
/// </summary>
public class EquityCardDistributionLevelsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }
}

public class EquityCardDistributionLevelsPageResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ICO { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public bool IsDefault { get; set; }

    public int Sort { get; set; }
}

/// <summary>
/// One card distributor level with its rules.
/// </summary>
public class EquityCardDistributionLevelResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public string ICO { get; set; }

    public bool IsDefault { get; set; }

    public int Sort { get; set; }

    public DistributionLevelConfigDto Config { get; set; }
}

/// <summary>
/// A card distributor level's new content; Config is stored as JSON.
/// </summary>
public class EquityCardsDistributionLevelUpdateRequestDto
{
    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ICO { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public int Sort { get; set; }

    public DistributionLevelConfigDto Config { get; set; }
}

public class EquityCardsDistributionLevelUpdateResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A new card distributor level of a site; Config is stored as JSON.
/// </summary>
public class EquityCardsDistributionLevelCreateRequestDto : EquityCardsDistributionLevelUpdateRequestDto
{
    public string SiteCode { get; set; }

    public bool IsDefault { get; set; }
}

public class EquityCardsDistributionLevelCreateResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// Whether a card distributor level was deleted.
/// </summary>
public class EquityCardsDistributionLevelDeleteResponseDto
{
    public bool Result { get; set; }
}
