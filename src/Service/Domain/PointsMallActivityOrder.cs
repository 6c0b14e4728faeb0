using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// An order that exchanged an activity goods of the points mall.
/// </summary>
public class PointsMallActivityOrder : FullAuditedAggregateRoot<Guid>
{
    public Guid OrderId { get; set; }

    public Guid ActivityId { get; set; }

    public Guid ActivityGoodsId { get; set; }
}
