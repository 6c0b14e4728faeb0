/*
 * Request and row shapes for paging the signed-in salesperson's commissions, one row per order
 * line. The request narrows by one commission state or takes all, and each row spreads the line's
 * commission over five separate amount fields, one per state, beside the order's after-sale state,
 * settlement time and days, commission record and the goods line's prices and quantity.
 */
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopDistribution;

/// <summary>
/// A page of the signed-in salesperson's commissions per order line, by commission state.
/// </summary>
public class ShopDistributionOrderPageRequestDto
{
    /// <summary>
    /// 0 waiting for settlement, 1 waiting for withdrawal, 2 arrived, 3 lapsed, 4 refunded; none for all.
    /// </summary>
    public int? Status { get; set; }

    /// <summary>
    /// 1-based.
    /// </summary>
    public int PageIndex { get; set; }

    /// <summary>
    /// An unset PageSize is 0, since it has no default here.
    /// </summary>
    public int PageSize { get; set; }
}

public class ShopDistributionOrderPageResponseDto
{
    /// <summary>
    /// The five amounts follow the five Status values in order: settlement, withdrawal, arrived,
    /// lapsed, refunded.
    /// </summary>
    public decimal WaitingForSettlement { get; set; }

    public decimal WaitingForWithdrawal { get; set; }

    public decimal AlreadyArrival { get; set; }

    public decimal Lapse { get; set; }

    public decimal Refund { get; set; }

    public Guid OrderGoodsId { get; set; }

    public Guid OrderId { get; set; }

    public AfterSaleStatus OrderAfterSaleStatus { get; set; }

    public bool OrderDelDistributionComputingForCancel { get; set; }

    /// <summary>
    /// OrderSettlementTime is nullable, so an unsettled order has no time here, while
    /// OrderSettlementDays is a plain int.
    /// </summary>
    public DateTime? OrderSettlementTime { get; set; }

    public int OrderSettlementDays { get; set; }

    public Guid OrderDistributionCommissionId { get; set; }

    /// <summary>
    /// The commission record's own state, beside the order's after-sale state above.
    /// </summary>
    public ShopCommissionStatus OrderDistributionCommissionStatus { get; set; }

    public string OrderOrderNo { get; set; }

    public decimal OrderDistributionCommission { get; set; }

    public string GoodsImage { get; set; }

    public int GoodsQuantity { get; set; }

    public Guid GoodsSkuId { get; set; }

    public string GoodsSkuName { get; set; }

    public decimal GoodsCostPrice { get; set; }

    public decimal GoodsRetailPrice { get; set; }

    public decimal GoodsSalePrice { get; set; }

    public string GoodsSpecificationValues { get; set; }

    public decimal OrderTotalDistributionMoney { get; set; }
}
