using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// A SKU of a points-mall activity and how many of it are left.
/// </summary>
public class PointsMallActivityGoods : FullAuditedAggregateRoot<Guid>
{
    public Guid ActivityId { get; set; }

    public int RemainderCount { get; set; }
}
