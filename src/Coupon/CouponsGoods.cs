using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Coupon;

/// <summary>
/// A SKU a coupon lists.
/// </summary>
public class CouponsGoods : AggregateRoot<Guid>
{
    public Guid CouponsId { get; set; }

    public Guid SkuId { get; set; }
}
