using QuaviNia.XTime.Enum;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Public;

/// <summary>
/// A site channel's promotions that run now or are to come, by title, recommendation, type and state.
/// </summary>
public class GetShopMarketingListRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Keyword { get; set; }

    public bool? IsRecommend { get; set; }

    public ShopMarketingType? MarketingType { get; set; }

    /// <summary>
    /// ShopMarketingStatus.InProgress or UpComing; none is both.
    /// </summary>
    public Status? ShopMarketingStatus { get; set; }
}

/// <summary>
/// A promotion of the shopper's list, with the member levels it is for and whether it runs now.
/// </summary>
public class GetShopMarketingListResponseDto
{
    public Guid Id { get; set; }

    public string Title { get; set; }

    public string Tag { get; set; }

    public ShopMarketingType Type { get; set; }

    public ShopMarketingGoodsJoinType GoodsJoinType { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public string Config { get; set; }

    public bool IsRecommend { get; set; }

    public List<ShopMarketingLevelsDto> LevelInfos { get; set; }

    public Status? ShopMarketingStatus { get; set; }
}

public class ShopMarketingLevelsDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }
}

/// <summary>
/// A page of the open group buys of a SKU.
/// </summary>
public class GetShopMarketingGroupBuyPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid SkuId { get; set; }
}

/// <summary>
/// An open group buy: who opened it, how many it needs, and how many places are left.
/// </summary>
public class GetShopMarketingGroupBuyPageResponseDto
{
    public Guid Id { get; set; }

    public Guid MarketingId { get; set; }

    public Guid SkuId { get; set; }

    public Guid GroupUser { get; set; }

    public int GroupNumber { get; set; }

    public int RemainderNumber { get; set; }

    public string Avatar { get; set; }

    public ShopMarketingGroupBuyStatus Status { get; set; }

    public DateTime CreateTime { get; set; }
}

/// <summary>
/// A group buy with its paid members.
/// </summary>
public class GetShopMarketingGroupBuyResponseDto : GetShopMarketingGroupBuyPageResponseDto
{
    public List<ShopMarketingGroupBuyOrderDto> GroupBuyOrders { get; set; }
}

public class ShopMarketingGroupBuyOrderDto
{
    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public string Avatar { get; set; }
}
