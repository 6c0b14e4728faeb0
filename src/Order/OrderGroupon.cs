using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The coupon a total order used: the coupon (GrouponId) and the user's copy of it (UserGrouponId).
/// </summary>
public class OrderGroupon : FullAuditedAggregateRoot<Guid>
{
    public Guid TotalOrderId { get; set; }

    public Guid GrouponId { get; set; }

    public Guid UserGrouponId { get; set; }

    /// <summary>What the coupon took off.</summary>
    public decimal CouponPrice { get; set; }

    public Guid OrderId { get; set; }

    /// <summary>Whether the buyer started the group buy.</summary>
    public bool? IsCreator { get; set; }

    public GrouponStatus Status { get; set; }

    public DateTime? EndTime { get; set; }
}
