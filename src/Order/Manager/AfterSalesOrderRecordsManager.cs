using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// The steps of after-sale cases; the parcel tracking holds it, the after-sales services write with it.
/// </summary>
public class AfterSalesOrderRecordsManager : DomainService
{
}
