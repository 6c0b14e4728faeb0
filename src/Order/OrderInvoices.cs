using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An invoice of one order; the admin order service holds its repository.
/// </summary>
public class OrderInvoices : FullAuditedAggregateRoot<Guid>
{
}
