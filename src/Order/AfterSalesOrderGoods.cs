/*
 * Holds a copy of one bought item's goods, SKU, count, price and points on an after-sale case,
 * built by AfterSalesOrderGoodsManager and tied to the case by both its Id and its number.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The bought item an after-sale case is about, as it was bought.
/// </summary>
public class AfterSalesOrderGoods : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    /// <summary>
    /// Refers to AfterSalesOrders.Id, while AfterSalesOrderNo holds that same case's No, so both
    /// must come from the same case.
    /// </summary>
    public Guid AfterSalesOrderId { get; set; }

    public string AfterSalesOrderNo { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsCode { get; set; }

    public string GoodsName { get; set; }

    public Guid SKUId { get; set; }

    public string SKUCode { get; set; }

    public string SKUName { get; set; }

    public string Title { get; set; }

    public string SKUThumb { get; set; }

    public string Specifications { get; set; }

    public int Type { get; set; }

    public bool IsGift { get; set; }

    public int Count { get; set; }

    public decimal ActualPrice { get; set; }

    public int UsedPoints { get; set; }
}
