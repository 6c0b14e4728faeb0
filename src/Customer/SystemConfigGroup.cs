using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Customer;

/// <summary>
/// A group of system settings. The admin goods service holds its repository.
/// </summary>
public class SystemConfigGroup : AggregateRoot<Guid>
{
}
