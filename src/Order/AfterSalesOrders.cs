/*
 * Holds one after-sale case: the order and item it concerns, the money to refund, and separate
 * status fields for the case, its refund and the returned goods. AfterSalesOrdersManager creates
 * it and changes these statuses one at a time. FinishTime stays null until a finish time is set.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An after-sale case the buyer (CreatorId) opened on a bought item.
/// </summary>
public class AfterSalesOrders : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid TotalOrderId { get; set; }

    public Guid OrderId { get; set; }

    /// <summary>
    /// Refers to one bought item of the order at OrderId, and AfterSalesOrderGoods keeps a copy of
    /// that item.
    /// </summary>
    public Guid ShopOrderGoodsId { get; set; }

    public AfterSaleStatus AfterSaleStatus { get; set; }

    public AfterSaleType AfterSaleType { get; set; }

    public decimal RefundMoney { get; set; }

    /// <summary>
    /// Business number made once in AfterSalesOrdersManager.CreateAsync; linked rows carry it as
    /// AfterSalesOrderNo.
    /// </summary>
    public string No { get; set; }

    public string TotalNo { get; set; }

    public string OrderNo { get; set; }

    public RefundStatus RefundStatus { get; set; }

    public AfterSaleGoodsStatus AfterSaleGoodsStatus { get; set; }

    public string AfterSaleReason { get; set; }

    public string Message { get; set; }

    /// <summary>The proof images, ','-separated.</summary>
    public string Images { get; set; }

    public int SkuCount { get; set; }

    public OperatorType OperatorType { get; set; }

    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// Leaves Id at its default value, whereas the manager uses the Guid constructor below.
    /// </summary>
    public AfterSalesOrders()
    {
    }

    public AfterSalesOrders(Guid id) : base(id)
    {
    }
}
