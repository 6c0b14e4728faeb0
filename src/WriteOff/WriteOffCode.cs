using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.WriteOff;

/// <summary>
/// A code redeemed at the counter. The admin goods service holds its repository.
/// </summary>
public class WriteOffCode : AggregateRoot<Guid>
{
}
