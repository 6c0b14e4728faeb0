using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Service.Dto.Admin;

/// <summary>
/// A page of points-mall activities, by name and by state (active, unstart, Ended, revoke), newest first.
/// </summary>
public class GetShopPointsMallActivityPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }

    public ProbabilityGamesType? ActivityType { get; set; }
}

/// <summary>
/// A points-mall activity, its state worked out from its dates and Status, and how many units its goods release.
/// </summary>
public class GetShopPointsMallActivityPageResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public bool IsDirectBuy { get; set; }

    public int LimitCount { get; set; }

    public QuaviNia.XTime.Enum.Status Status { get; set; }

    public DateTime CreateTime { get; set; }

    public ProbabilityGamesType ActivityType { get; set; }

    public int ReleaseTotalCount { get; set; }
}
