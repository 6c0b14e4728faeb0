using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Coupon.Dto.Admin;

/// <summary>
/// A page of coupons, by name and type.
/// </summary>
public class GetShopCouponsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }

    public int? CouponsType { get; set; }
}

/// <summary>
/// A coupon as the admin sees it.
/// </summary>
public class GetShopCouponsResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int CouponsType { get; set; }

    public decimal CouponsParam { get; set; }

    public decimal? CouponsCondition { get; set; }

    public DateTime ReleaseStartTime { get; set; }

    public DateTime ReleaseEndTime { get; set; }

    public ValidityType ValidityType { get; set; }

    public int ValidityCount { get; set; }

    public DateTime ValidityTime { get; set; }

    public ShopGoodsCouponsType ShopGoodsCouponsType { get; set; }

    public int ReleaseCount { get; set; }

    public int RemainderCount { get; set; }

    /// <summary>
    /// JSON of ReceiveLimitDto; empty is no limit.
    /// </summary>
    public string ReceiveLimit { get; set; }

    public string CouponsImage { get; set; }

    public ShopCouponsStatus Status { get; set; }

    public DateTime CreationTime { get; set; }

    /// <summary>
    /// The SKUs the coupon lists, unless it is for all goods.
    /// </summary>
    public List<ShopGood> ShopGoodsInfo { get; set; }
}

/// <summary>
/// A coupon of the page, with how many shoppers have claimed it.
/// </summary>
public class GetShopCouponsPageResponseDto : GetShopCouponsResponseDto
{
    public int ReceivedCount { get; set; }
}

/// <summary>
/// A coupon's terms; ShopGoodsSkuId are the SKUs it is for (or not for), unless it is for all goods.
/// </summary>
public abstract class ShopCouponsRequestDto
{
    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int CouponsType { get; set; }

    public decimal CouponsParam { get; set; }

    public decimal? CouponsCondition { get; set; }

    public DateTime ReleaseStartTime { get; set; }

    public DateTime ReleaseEndTime { get; set; }

    public ValidityType ValidityType { get; set; }

    public int ValidityCount { get; set; }

    public DateTime ValidityTime { get; set; }

    public ShopGoodsCouponsType ShopGoodsCouponsType { get; set; }

    public int ReleaseCount { get; set; }

    public ReceiveLimitDto ReceiveLimit { get; set; }

    public string CouponsImage { get; set; }

    public ShopCouponsStatus Status { get; set; }

    public List<Guid> ShopGoodsSkuId { get; set; }
}

/// <summary>
/// A new coupon of a site.
/// </summary>
public class CreateShopCouponsRequestDto : ShopCouponsRequestDto
{
    public string SiteCode { get; set; }
}

public class CreateShopCouponsResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A coupon's new terms; ReleaseCount may not fall below what is left plus what has been claimed.
/// </summary>
public class UpdateShopCouponsRequestDto : ShopCouponsRequestDto
{
}

public class UpdateShopCouponsStatusRequestDto
{
    public ShopCouponsStatus Status { get; set; }
}
