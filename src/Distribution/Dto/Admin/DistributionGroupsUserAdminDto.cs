using QuaviNia.XTime.Shop.User.Enum;

namespace QuaviNia.XTime.Shop.Distribution.Dto.Admin;

/// <summary>
/// A page of a site's salespeople, by status, review status, phone, name and team name, newest first.
/// </summary>
public class DistributionGroupsUserPageRequestDto
{
    public string SiteCode { get; set; }

    public DistributionUserStatus? Status { get; set; }

    public DistributionUserReviewStatus? ReviewStatus { get; set; }

    public string PhoneNumber { get; set; }

    public string Name { get; set; }

    public string GroupName { get; set; }

    /// <summary>
    /// 1-based.
    /// </summary>
    public int PageIndex { get; set; }

    public int PageSize { get; set; }
}

public class DistributionGroupsUserPageResponseDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string Name { get; set; }

    public string PhoneNumber { get; set; }

    public string GroupName { get; set; }

    public Guid GroupId { get; set; }

    public decimal CustomerRatio { get; set; }

    public decimal PlatformRatio { get; set; }

    public decimal SalesmanRatio { get; set; }

    public DistributionUserStatus Status { get; set; }

    public DateTime CreationTime { get; set; }

    public Guid? RootInviterId { get; set; }

    public Guid? InviterId { get; set; }

    public DistributionUserReviewStatus ReviewStatus { get; set; }

    public Guid? CreatorId { get; set; }
}

/// <summary>
/// Enables or disables one salesperson record.
/// </summary>
public class DistributionGroupsUserUpdateStatusDto
{
    public Guid Id { get; set; }

    public DistributionUserStatus Status { get; set; }
}

/// <summary>
/// Sets the review status of one salesperson record.
/// </summary>
public class DistributionGroupsUserUpdateReviewStatusDto
{
    public Guid Id { get; set; }

    public DistributionUserReviewStatus ReviewStatus { get; set; }
}

/// <summary>
/// A salesperson's review status, inviter (by phone; empty keeps it) and team (empty keeps it).
/// </summary>
public class DistributionGroupsUserUpdateDto
{
    public Guid Id { get; set; }

    public DistributionUserReviewStatus ReviewStatus { get; set; }

    public string InviterPhone { get; set; }

    public Guid GroupId { get; set; }
}
