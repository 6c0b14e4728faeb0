namespace QuaviNia.XTime.Shop.Shop.Dto.ShopDistribution;

/// <summary>
/// A page of the signed-in salesperson's direct members, by name, join time and layer.
/// </summary>
public class ShopDistributionMemberPageRequestDto
{
    public string Keyword { get; set; }

    public DateTime? MemberTimeStart { get; set; }

    public DateTime? MemberTimeEnd { get; set; }

    public int? LayerNumber { get; set; }

    /// <summary>
    /// 1-based.
    /// </summary>
    public int PageIndex { get; set; }

    public int PageSize { get; set; }
}

public class ShopDistributionMemberPageResponseDto
{
    public string UserNickName { get; set; }

    public Guid UserId { get; set; }

    public string UserMobile { get; set; }

    public DateTime UserCreationTime { get; set; }

    public string UserAvatarFileId { get; set; }
}
