using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Customer;

/// <summary>
/// A SaaS customer's settings. The admin goods service holds its repository.
/// </summary>
public class SaasUserConfig : AggregateRoot<Guid>
{
}
