namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A team of card distributors.
/// </summary>
public class EquityCardDistributionGroupsResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }
}

/// <summary>
/// How many members a team of card distributors has.
/// </summary>
public class EquityCardDistributionUserGroupsCountResponseDto
{
    public int TotalCount { get; set; }
}

/// <summary>
/// A card distributor's membership of a team.
/// </summary>
public class EquityCardDistributionUserGroupsDto
{
    public Guid Id { get; set; }

    public Guid GroupId { get; set; }

    public Guid UserId { get; set; }
}
