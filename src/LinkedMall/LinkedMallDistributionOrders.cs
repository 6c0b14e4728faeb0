using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// A purchase at the mall asked for after a total order was paid: the request and the mall's answer, as JSON.
/// </summary>
public class LinkedMallDistributionOrders : FullAuditedAggregateRoot<Guid>
{
    public Guid TotalOrderId { get; set; }

    public Guid OrderId { get; set; }

    public string Request { get; set; }

    public string Response { get; set; }
}
