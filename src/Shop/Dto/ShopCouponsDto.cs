using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto;

/// <summary>
/// The coupons a goods qualifies for.
/// </summary>
public class GetShopCouponsByGoodsSkuRequestDto
{
    public Guid GoodsId { get; set; }
}

/// <summary>
/// A coupon the shopper may claim: whether they still may (IsReceive) and how many valid claims they hold.
/// </summary>
public class GetShopCouponsByGoodsSkuResponseDto
{
    public Guid Id { get; set; }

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

    public int RemainderCount { get; set; }

    /// <summary>
    /// JSON of ReceiveLimitDto; empty is no limit.
    /// </summary>
    public string ReceiveLimit { get; set; }

    public string CouponsImage { get; set; }

    public bool IsReceive { get; set; } = true;

    public int ReceiveCount { get; set; }
}

public class ShopCouponsReceiveRequestDto
{
    public Guid Id { get; set; }
}

/// <summary>
/// A page of my coupons of a site; CouponUseType picks usable, used or expired ones.
/// </summary>
public class GetUserShopCouponsRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public CouponUseType? CouponUseType { get; set; }
}

/// <summary>
/// A coupon I claimed.
/// </summary>
public class GetUserShopCouponsResponseDto
{
    public Guid Id { get; set; }

    public Guid CouponsId { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int CouponsType { get; set; }

    public decimal CouponsParam { get; set; }

    public decimal CouponsCondition { get; set; }

    public DateTime ValidityStartTime { get; set; }

    public DateTime ValidityEndTime { get; set; }

    public string CouponsImage { get; set; }

    public ShopGoodsCouponsType ShopGoodsCouponsType { get; set; }

    public bool IsUsed { get; set; }

    public DateTime CreateTime { get; set; }
}

/// <summary>
/// The SKUs of my order, to find the coupons I may use on them.
/// </summary>
public class GetUserCanUseShopCouponsRequestDto
{
    public string SiteCode { get; set; }

    public List<Guid> SkuIds { get; set; }
}

/// <summary>
/// A coupon I may use, with the SKUs of the order it covers.
/// </summary>
public class GetUserCanUseShopCouponsResponseDto : GetUserShopCouponsResponseDto
{
    public List<Guid> SkuIds { get; set; }
}
