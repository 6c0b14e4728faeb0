/*
 * Builds and updates LinkedMallMainOrder entities. Ids and amounts are copied as given, and the
 * two state names are turned into enums through the injected LinkedMallSubOrderManager, so main
 * orders and sub-orders share one parsing rule. This manager changes only the two state fields
 * after creation.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.LinkedMall.Manager;

/// <summary>
/// Makes and changes mall main orders; the caller saves them through ILinkedMallMainOrderRepository. State
/// names are read as the sub-order manager reads them.
/// </summary>
public class LinkedMallMainOrderManager : DomainService
{
    /// <summary>
    /// Used only for its LMOrderStatus and LogisticStatus parsers; no sub-order is created or
    /// changed through it.
    /// </summary>
    private readonly LinkedMallSubOrderManager _subOrderManager;

    public LinkedMallMainOrderManager(LinkedMallSubOrderManager subOrderManager)
    {
        _subOrderManager = subOrderManager;
    }

    /// <summary>
    /// Parsing runs while the object is built, so an unknown or null state name throws from the
    /// call itself, before any entity or Task exists.
    /// </summary>
    public Task<LinkedMallMainOrder> CreateAsync(string siteCode, string channelCode, string distributionTradeId, string mainDistributionOrderId,
        string logisticsStatus, long? orderAmount, string orderStatus, string createDate, Guid totalOrderId, string totalNo, Guid orderId, string no) =>
        Task.FromResult(new LinkedMallMainOrder
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            DistributionTradeId = distributionTradeId,
            MainDistributionOrderId = mainDistributionOrderId,
            LogisticsStatus = _subOrderManager.LogisticStatus(logisticsStatus),
            OrderAmount = orderAmount,
            OrderStatus = _subOrderManager.LMOrderStatus(orderStatus),
            CreateDate = createDate,
            TotalOrderId = totalOrderId,
            TotalNo = totalNo,
            OrderId = orderId,
            No = no
        });

    /// <summary>
    /// A name that fails to parse throws and leaves the current state untouched, since the
    /// assignment happens after parsing.
    /// </summary>
    public Task UpdateOrderStatus(LinkedMallMainOrder mainOrder, string orderStatus)
    {
        mainOrder.OrderStatus = _subOrderManager.LMOrderStatus(orderStatus);
        return Task.CompletedTask;
    }

    public Task UpdateOrderLogisticsStatus(LinkedMallMainOrder mainOrder, string logisticsStatus)
    {
        mainOrder.LogisticsStatus = _subOrderManager.LogisticStatus(logisticsStatus);
        return Task.CompletedTask;
    }
}
