using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.RefundRecords;

/// <summary>
/// A refund paid out. The admin goods service holds its repository.
/// </summary>
public class RefundRecord : AggregateRoot<Guid>
{
}
