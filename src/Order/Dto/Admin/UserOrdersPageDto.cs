using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.XTime.Shop.Order.Dto.Admin;

/// <summary>
/// One user's paid orders on the site (header SiteCode), of a category.
/// </summary>
public class UserOrdersPageRequestDto : PagedAndSortedResultRequestDto
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public OrderCategory? Category { get; set; }
}

/// <summary>
/// An order of a user: its money, buyer, consignee and items.
/// </summary>
public class UserOrdersPageResponseDto
{
    public Guid OrderId { get; set; }

    public string No { get; set; }

    public Guid UserId { get; set; }

    public string UserNickName { get; set; }

    public string UserName { get; set; }

    public OrderStatus Status { get; set; }

    public DateTime CreationTime { get; set; }

    public int PayType { get; set; }

    public DeliveryType DeliveryType { get; set; }

    public int OrderGoodsSkuCount { get; set; }

    public decimal TotalMoney { get; set; }

    public decimal TotalPayMoney { get; set; }

    public decimal AdjustMoney { get; set; }

    public decimal CouponPrice { get; set; }

    public decimal Freight { get; set; }

    public int Integral { get; set; }

    public decimal IntegralDeductionPrice { get; set; }

    public string Remark { get; set; }

    public List<ShopOrderGoodsDto> ShopOrderGoodsDtos { get; set; } = new();
}
