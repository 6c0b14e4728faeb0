/*
 * Builds and updates LinkedMallSubOrder entities and owns the two parsers that turn the mall's
 * order and logistics state names into LinkedMallOrderStatus and LogisticsStatus;
 * LinkedMallMainOrderManager calls the same parsers. Item fields come in as the mall's strings and
 * are stored unparsed.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.LinkedMall.Manager;

/// <summary>
/// Makes and changes mall sub-orders and reads the mall's state names; the caller saves them through
/// ILinkedMallSubOrderRepository. A state name the shop does not know throws.
/// </summary>
public class LinkedMallSubOrderManager : DomainService
{
    /// <summary>
    /// Price and ItemId stay strings and only the two state names are converted; a failed parse
    /// throws from the call itself, before the Task is made.
    /// </summary>
    public Task<LinkedMallSubOrder> CreateAsync(string siteCode, string channelCode, string distributionTradeId, string mainDistributionOrderId,
        string subDistributionOrderId, string itemId, string itemPic, string price, string itemTitle, int? number, string skuId, string skuName,
        string orderStatus, string logisticsStatus, Guid totalOrderId, string totalNo, Guid orderId, string no, Guid shopOrderGoodsId) =>
        Task.FromResult(new LinkedMallSubOrder
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            DistributionTradeId = distributionTradeId,
            MainDistributionOrderId = mainDistributionOrderId,
            SubDistributionOrderId = subDistributionOrderId,
            ItemId = itemId,
            ItemPic = itemPic,
            Price = price,
            ItemTitle = itemTitle,
            Number = number,
            SkuId = skuId,
            SkuName = skuName,
            OrderStatus = LMOrderStatus(orderStatus),
            LogisticsStatus = LogisticStatus(logisticsStatus),
            TotalOrderId = totalOrderId,
            TotalNo = totalNo,
            OrderId = orderId,
            No = no,
            ShopOrderGoodsId = shopOrderGoodsId
        });

    public Task UpdateOrderStatus(LinkedMallSubOrder subOrder, string orderStatus)
    {
        subOrder.OrderStatus = LMOrderStatus(orderStatus);
        return Task.CompletedTask;
    }

    public Task UpdateOrderLogisticsStatus(LinkedMallSubOrder subOrder, string logisticsStatus)
    {
        subOrder.LogisticsStatus = LogisticStatus(logisticsStatus);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Enum.Parse with ignoreCase true matches names regardless of letter case. A numeric string
    /// parses to that number even if no member has it, and null throws ArgumentNullException.
    /// </summary>
    public LinkedMallOrderStatus LMOrderStatus(string orderStatus) => System.Enum.Parse<LinkedMallOrderStatus>(orderStatus, true);

    /// <summary>
    /// Same parsing rules as LMOrderStatus, applied to the logistics state.
    /// </summary>
    public LogisticsStatus LogisticStatus(string logisticsStatus) => System.Enum.Parse<LogisticsStatus>(logisticsStatus, true);
}
