/*
 * Data shapes for the admin salesperson calls: one flat row combining a team membership's ids,
 * statuses and three ratios with names and phones, and a bare success flag that the status, review
 * and edit calls return.
 */
using QuaviNia.XTime.Shop.User.Enum;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A salesperson with their name, phone, inviter's phone and team name.
/// </summary>
public class DistributionGroupsUserDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public Guid GroupId { get; set; }

    public DistributionUserStatus Status { get; set; }

    public DistributionUserReviewStatus ReviewStatus { get; set; }

    public decimal CustomerRatio { get; set; }

    public decimal PlatformRatio { get; set; }

    public decimal SalesmanRatio { get; set; }

    /// <summary>
    /// Nullable, unlike UserId and GroupId, so a row may carry no inviter or root inviter.
    /// </summary>
    public Guid? InviterId { get; set; }

    public Guid? RootInviterId { get; set; }

    public DateTime CreationTime { get; set; }

    public string Name { get; set; }

    public string PhoneNumber { get; set; }

    public string InviterPhone { get; set; }

    public string GroupName { get; set; }
}

/// <summary>
/// Carries only whether the change succeeded, not the changed row.
/// </summary>
public class CreateUpdateDistributionGroupsUserResponseDto
{
    public bool Result { get; set; }
}
