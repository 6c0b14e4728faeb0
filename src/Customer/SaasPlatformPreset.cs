using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Customer;

/// <summary>
/// A SaaS platform preset. The admin goods service holds its repository.
/// </summary>
public class SaasPlatformPreset : AggregateRoot<Guid>
{
}
