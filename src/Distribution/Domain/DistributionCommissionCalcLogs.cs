using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// One settlement of an order line's commissions (or a failed settlement of an order): the buyer, what was paid, and the two layers' salespeople and amounts.
/// </summary>
public class DistributionCommissionCalcLogs : FullAuditedAggregateRoot<Guid>
{
    public Guid OrderUserId { get; set; }

    public Guid OrderId { get; set; }

    public Guid? OrderGoodsId { get; set; }

    public decimal OrderPayMoney { get; set; }

    public Guid? FirstDistributionUserId { get; set; }

    public decimal FirstDistributionCommission { get; set; }

    public Guid? SecondDistributionUserId { get; set; }

    public decimal SecondDistributionCommission { get; set; }

    public ShopDistributionCommissionCalcStatus Status { get; set; }
}
