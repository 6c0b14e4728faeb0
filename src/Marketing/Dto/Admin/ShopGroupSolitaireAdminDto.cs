using QuaviNia.XTime.Enum;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A page of a site's group solitaires, by title and tab.
/// </summary>
public class GetShopGroupSolitairePageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }

    public GroupSolitaireType? GroupSolitaireType { get; set; }
}

/// <summary>
/// A group solitaire of the admin's page: its distributor, tab and paid orders.
/// </summary>
public class GetShopGroupSolitairePageResponseDto
{
    public Guid Id { get; set; }

    public string Title { get; set; }

    public string Synopsis { get; set; }

    public string Images { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public Guid DistributionUserId { get; set; }

    public string DistributionUserName { get; set; }

    public bool IsPublic { get; set; }

    public Status Status { get; set; }

    public DateTime CreateTime { get; set; }

    public int JoinCount { get; set; }

    public int VisitCount { get; set; }

    public GroupSolitaireType? GroupSolitaireType { get; set; }

    public int OrderCount { get; set; }
}

/// <summary>
/// A group solitaire with how many goods, paid orders and money it brought.
/// </summary>
public class GetShopGroupSolitaireResponseDto : GetShopGroupSolitairePageResponseDto
{
    public int ShopGoodsCount { get; set; }

    public decimal OrderMoney { get; set; }

    public decimal CommissionMoney { get; set; }
}

public class UpdateShopGroupSolitaireStatusResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A page of a group solitaire's paid orders.
/// </summary>
public class GetShopGroupSolitaireOrdersPageRequestDto : PagedRequestDto
{
    public Guid Id { get; set; }
}

public class GetShopGroupSolitaireOrdersPageResponseDto
{
    public Guid OrderId { get; set; }

    public string OrderNo { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public decimal OrderMoney { get; set; }

    public List<ShopGroupSolitaireOrderGoods> GroupSolitaireOrderGoods { get; set; }
}

/// <summary>
/// A line of a group solitaire's order.
/// </summary>
public class ShopGroupSolitaireOrderGoods
{
    public Guid GoodsId { get; set; }

    public Guid SKUId { get; set; }

    public int Count { get; set; }

    public decimal ActualPrice { get; set; }
}
