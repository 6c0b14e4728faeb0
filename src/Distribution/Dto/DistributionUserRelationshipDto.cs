using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Distribution.Dto;

/// <summary>
/// Binds a user to the inviter whose code they used, on a site.
/// </summary>
public class DistributionUserRelationshipCreateRequestDto
{
    public Guid userId { get; set; }

    public string siteCode { get; set; }

    public string inviterCode { get; set; }
}

/// <summary>
/// Binds the signed-in user to the inviter whose code they used, on a site.
/// </summary>
public class CreateUserRelationshipRequestDto
{
    public string siteCode { get; set; }

    public string inviterCode { get; set; }
}

public class DistributionUserRelationshipCreateResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A user bound to an inviter on a site.
/// </summary>
public class DistributionUserRelationshipDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public string SiteCode { get; set; }

    public int Layer { get; set; }

    public DistributionUserRelationshipStatusEmnu Status { get; set; }

    public DateTime CreateDate { get; set; }
}

/// <summary>
/// A page of the users the signed-in user invited on a site.
/// </summary>
public class DistributionUserRelationshipPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }
}

public class DistributionUserRelationshipPageResponseDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public int Layer { get; set; }

    public DateTime CreateDate { get; set; }
}
