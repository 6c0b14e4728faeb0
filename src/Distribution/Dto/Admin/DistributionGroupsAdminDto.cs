using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Shop.Distribution.Dto.Admin;

/// <summary>
/// A page of a site's teams, by name, highest Sort first.
/// </summary>
public class DistributionGroupsPageRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }

    /// <summary>
    /// 1-based.
    /// </summary>
    public int PageIndex { get; set; }

    public int PageSize { get; set; }
}

public class DistributionGroupsPageResponseDto
{
    public Guid GroupId { get; set; }

    public string Name { get; set; }
}

/// <summary>
/// A new team of a site.
/// </summary>
public class DistributionGroupCreateRequestDto
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string Code { get; set; }

    public int Sort { get; set; }

    public Status Status { get; set; }
}

public class CreateUpdateDistributionGroupsResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A team's new name.
/// </summary>
public class DistributionGroupsUpdateRequestDto
{
    public string Name { get; set; }
}
