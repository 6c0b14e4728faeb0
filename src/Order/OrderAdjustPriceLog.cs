using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// A price change the admin made on an unpaid order: from what, to what, by whom.
/// </summary>
public class OrderAdjustPriceLog : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid OrderId { get; set; }

    public string OrderNo { get; set; }

    public decimal BeforeMoney { get; set; }

    public decimal AfterMoney { get; set; }

    public Guid? UserId { get; set; }
}
