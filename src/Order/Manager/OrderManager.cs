using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// The domain service of orders; the admin order service holds it.
/// </summary>
public class OrderManager : DomainService
{
}
