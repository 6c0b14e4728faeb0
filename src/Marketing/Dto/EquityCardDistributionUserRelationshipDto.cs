using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Distribution;

namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// A user bound to the card distributor who invited them, on a site.
/// </summary>
public class EquityCardDistributionUserRelationshipDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public string UserPhone { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public int Layer { get; set; }

    public DistributionUserRelationshipStatusEmnu Status { get; set; }

    public bool IsBuyCard { get; set; }

    public DateTime CreateDate { get; set; }
}

/// <summary>
/// A page of invitation relationships, newest first.
/// </summary>
public class EquityCardDistributionUserRelationshipDetailRequestDto : PagedRequestDto
{
}

public class EquityCardDistributionUserRelationshipDetailPageResponseDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string UserPhone { get; set; }

    public string UserName { get; set; }

    public string AvatarUrl { get; set; }
}

/// <summary>
/// A page of what an inviter earned on one card, newest record first.
/// </summary>
public class EquityCardDistributionUserRelationshipFriendRequestDto : PagedRequestDto
{
    public Guid EquityCardId { get; set; }

    public Guid UserId { get; set; }
}

public class EquityCardDistributionUserRelationshipFriendPageResponseDto
{
    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public string EquityCardImg { get; set; }

    public decimal PayMoney { get; set; }

    public decimal Commission { get; set; }

    public decimal InvitedBonus { get; set; }

    public decimal LevelBonus { get; set; }

    public DateTime? CreateDate { get; set; }

    public decimal InvitedTotalBonus { get; set; }
}
