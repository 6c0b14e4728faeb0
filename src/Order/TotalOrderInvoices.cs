using QuaviNia.XTime.Common.Enum.Invoice;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An invoice a buyer asked for on a total order.
/// </summary>
public class TotalOrderInvoices : FullAuditedAggregateRoot<Guid>
{
    public Guid TotalOrderId { get; set; }

    public Guid UserId { get; set; }

    public InvoiceStatus InvoiceStatus { get; set; }
}
