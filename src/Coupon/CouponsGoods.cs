using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Coupon;

/// <summary>
/// A SKU a coupon lists, with its goods' and its own name.
/// </summary>
public class CouponsGoods : AggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid CouponsId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string SkuName { get; set; }
}
