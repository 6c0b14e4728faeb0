/*
 * Three small domain services each overwrite one field on an entity the caller has already loaded:
 * the group buy's end time or status, a group buy order's payment status, and a promotion order's
 * order status or payment status. None of them validate the new value or save it.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Changes group buys and their orders and the orders of promotions; the caller saves them through their
/// repositories.
/// </summary>
public class MarketingGroupBuyManager : DomainService
{
    /// <summary>
    /// The new end time is not compared with any other time on the group buy.
    /// </summary>
    public Task UpdateEndTime(MarketingGroupBuy groupBuy, DateTime endTime)
    {
        groupBuy.EndTime = endTime;
        return Task.CompletedTask;
    }

    public Task UpdateStatus(MarketingGroupBuy groupBuy, ShopMarketingGroupBuyStatus status)
    {
        groupBuy.Status = status;
        return Task.CompletedTask;
    }
}

public class MarketingGroupBuyOrderManager : DomainService
{
    public Task UpdatePaymentStatus(MarketingGroupBuyOrder groupBuyOrder, PaymentStatus paymentStatus)
    {
        groupBuyOrder.PaymentStatus = paymentStatus;
        return Task.CompletedTask;
    }
}

/// <summary>
/// Order status and payment status are set by separate calls, so changing both takes two calls.
/// </summary>
public class MarketingActivityOrdersManager : DomainService
{
    public Task UpdateTotalOrderStatus(MarketingActivityOrders activityOrders, OrderStatus status)
    {
        activityOrders.Status = status;
        return Task.CompletedTask;
    }

    public Task UpdateTotalOrderPaymentStatus(MarketingActivityOrders activityOrders, PaymentStatus paymentStatus)
    {
        activityOrders.PaymentStatus = paymentStatus;
        return Task.CompletedTask;
    }
}
