using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// The domain service of split-refund records; the after-sales service holds it.
/// </summary>
public class OrderPaySplitRefundRecordsManager : DomainService
{
}
