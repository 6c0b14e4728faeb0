using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A coupon a user claimed, with the coupon's terms as they were and the window it is valid in.
/// </summary>
public class UserCoupons : AggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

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
