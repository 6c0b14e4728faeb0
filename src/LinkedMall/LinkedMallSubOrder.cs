using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// A line of a mall main order, tied to the shop's order goods row of the same mall SKU.
/// </summary>
public class LinkedMallSubOrder : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string DistributionTradeId { get; set; }

    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public string ItemId { get; set; }

    public string ItemPic { get; set; }

    public string Price { get; set; }

    public string ItemTitle { get; set; }

    public int? Number { get; set; }

    public string SkuId { get; set; }

    public string SkuName { get; set; }

    public LinkedMallOrderStatus OrderStatus { get; set; }

    public LogisticsStatus LogisticsStatus { get; set; }

    public Guid TotalOrderId { get; set; }

    public string TotalNo { get; set; }

    public Guid OrderId { get; set; }

    public string No { get; set; }

    public Guid ShopOrderGoodsId { get; set; }
}
