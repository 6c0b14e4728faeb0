using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// A SKU of a points-mall activity, its price in points (and money), how many were released and how many are left.
/// </summary>
public class PointsMallActivityGoods : FullAuditedAggregateRoot<Guid>
{
    public Guid ActivityId { get; set; }

    public string SiteCode { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string SkuName { get; set; }

    public int ReleaseCount { get; set; }

    public int Points { get; set; }

    public decimal Money { get; set; }

    public int RemainderCount { get; set; }
}
