using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

public class GetUserPointRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    /// <summary>
    /// Plus lists gains, Minus losses; none lists both.
    /// </summary>
    public UserPointType? UserPointType { get; set; }
}

/// <summary>
/// One change of the user's points.
/// </summary>
public class GetUserPointResponseDto
{
    public Guid Id { get; set; }

    public UserPointType Type { get; set; }

    public int AddPoints { get; set; }

    public int NewPoints { get; set; }

    public DateTime CreateTime { get; set; }
}

/// <summary>
/// Count is the user's balance, TotalCount the points ever gained.
/// </summary>
public class UserPointsResponseDto
{
    public int Count { get; set; }

    public int TotalCount { get; set; }
}
