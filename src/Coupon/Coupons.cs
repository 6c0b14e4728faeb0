using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Coupon;

/// <summary>
/// A coupon, for all goods or for or but the SKUs it lists (CouponsGoods).
/// </summary>
public class Coupons : FullAuditedAggregateRoot<Guid>
{
    public ShopGoodsCouponsType ShopGoodsCouponsType { get; set; }
}
