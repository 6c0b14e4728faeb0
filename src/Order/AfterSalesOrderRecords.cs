using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A step of an after-sale case: the state it moved to and, for a parcel, its number, the phone it goes to and
/// the last tracking (JSON).
/// </summary>
public class AfterSalesOrderRecords : FullAuditedAggregateRoot<Guid>
{
    public Guid AfterSalesOrderId { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public string LogisticsNo { get; set; }

    public string Mobile { get; set; }

    public string LogisticsInfo { get; set; }

    public DateTime CreateTime { get; set; }
}
