using QuaviNia.XTime.Enum;
using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Distribution.Dto.Admin;

/// <summary>
/// A page of a site's distribution levels, by name, highest Sort first.
/// </summary>
public class GetDistributionLevelPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }
}

public class GetDistributionLevelPageResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public bool IsDefault { get; set; }

    public string ICO { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public int Sort { get; set; }

    public Status Status { get; set; }
}

/// <summary>
/// A new distribution level; Config is stored as JSON.
/// </summary>
public class CreateDistributionLevelRequestDto : UpdateDistributionLevelRequestDto
{
    public string SiteCode { get; set; }
}

public class CreateDistributionLevelResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A distribution level's new content; Config is stored as JSON.
/// </summary>
public class UpdateDistributionLevelRequestDto
{
    public string Name { get; set; }

    public string Synopsis { get; set; }

    public bool IsDefault { get; set; }

    public string ICO { get; set; }

    public string CardBackGroundColor { get; set; }

    public string CardBackGroundImage { get; set; }

    public object Config { get; set; }

    public int Sort { get; set; }

    public Status Status { get; set; }
}

/// <summary>
/// One distribution level with its rules.
/// </summary>
public class GetDistributionLevelResponseDto : GetDistributionLevelPageResponseDto
{
    public object Config { get; set; }
}

/// <summary>
/// A distribution level's new status.
/// </summary>
public class UpdateDistributionLevelStatusRequestDto
{
    public Status Status { get; set; }
}
