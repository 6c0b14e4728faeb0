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

    public AfterSaleType AfterSaleType { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string AfterSalesOrderNo { get; set; }

    public string CustomerMessage { get; set; }

    public string BusinessMessage { get; set; }

    public string SystemMessage { get; set; }

    public Guid LogisticsId { get; set; }

    public string LogisticsName { get; set; }

    public string LogisticsCode { get; set; }

    public string Images { get; set; }

    public string Remark { get; set; }

    public OperatorType OperatorType { get; set; }

    public string OperatorName { get; set; }

    public string ErrorMsg { get; set; }

    /// <summary>The step as the negotiation history shows it.</summary>
    public string NegotiationHistory { get; set; }
}
