/*
 * Sets fields on total orders, their per-supplier orders and order goods, one field per method, in
 * memory only; nothing here loads or saves. Every method finishes synchronously with a completed
 * task. Only the two status setters do more than assign: they stamp FinishTime when the state
 * becomes Completed, reading DateTime.MinValue as "not yet finished", which is the value order
 * creation writes. Changing an order does not change its total order or goods, so a caller keeps
 * them in step by calling the matching setter on each.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Changes total orders, their orders and order goods; the caller saves them through their repositories.
/// </summary>
public class TotalOrderManager : DomainService
{
    /// <summary>
    /// Sets the state; an order that becomes completed is finished now, unless it already was.
    /// </summary>
    public Task UpdateShopOrderStatus(Orders order, OrderStatus status)
    {
        order.Status = status;
        // Checking MinValue keeps the first finish time. Completing twice, for example on a retry,
        // leaves the earlier stamp in place.
        if (status == OrderStatus.Completed && order.FinishTime == DateTime.MinValue)
        {
            // Local server time.
            order.FinishTime = DateTime.Now;
        }
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderDeliveryStatus(Orders order, DeliveryStatus deliveryStatus)
    {
        order.DeliveryStatus = deliveryStatus;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderDeliveryTime(Orders order, DateTime deliveryTime)
    {
        order.DeliveryTime = deliveryTime;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets the state; a total order that becomes completed is finished now, unless it already was.
    /// </summary>
    public Task UpdateShopTotalOrderStatus(TotalOrders totalOrder, OrderStatus status)
    {
        totalOrder.Status = status;
        // Same rule as for orders. A total order whose FinishTime was already set through
        // UpdateShopTotalOrderFinishTime keeps that value.
        if (status == OrderStatus.Completed && totalOrder.FinishTime == DateTime.MinValue)
        {
            totalOrder.FinishTime = DateTime.Now;
        }
        return Task.CompletedTask;
    }

    public Task UpdateShopTotalOrderDeliveryStatus(TotalOrders totalOrder, DeliveryStatus deliveryStatus)
    {
        totalOrder.DeliveryStatus = deliveryStatus;
        return Task.CompletedTask;
    }

    public Task UpdateShopTotalOrderDeliveryTime(TotalOrders totalOrder, DateTime deliveryTime)
    {
        totalOrder.DeliveryTime = deliveryTime;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Overwrites unconditionally, including a stamp made by UpdateShopTotalOrderStatus. Passing
    /// DateTime.MinValue makes the next completion stamp the time again.
    /// </summary>
    public Task UpdateShopTotalOrderFinishTime(TotalOrders totalOrder, DateTime finishTime)
    {
        totalOrder.FinishTime = finishTime;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderGoodsOrderStatus(OrderGoods orderGoods, OrderStatus status)
    {
        orderGoods.OrderStatus = status;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderSignTime(Orders order, DateTime signTime)
    {
        order.SignTime = signTime;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Overwrites unconditionally, like the total-order setter; DateTime.MinValue re-arms the stamp
    /// in UpdateShopOrderStatus.
    /// </summary>
    public Task UpdateShopOrderFinishTime(Orders order, DateTime finishTime)
    {
        order.FinishTime = finishTime;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Takes a nullable date, so null clears the order's pay date. The total-order setter only
    /// takes a non-null date.
    /// </summary>
    public Task UpdateShopOrderPayDate(Orders order, DateTime? payDate)
    {
        order.PayDate = payDate;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderPaymentStatus(Orders order, PaymentStatus paymentStatus)
    {
        order.PaymentStatus = paymentStatus;
        return Task.CompletedTask;
    }

    public Task UpdateShopTotalOrderSignTime(TotalOrders totalOrder, DateTime signTime)
    {
        totalOrder.SignTime = signTime;
        return Task.CompletedTask;
    }

    public Task UpdateShopTotalOrderPayDate(TotalOrders totalOrder, DateTime payDate)
    {
        totalOrder.PayDate = payDate;
        return Task.CompletedTask;
    }

    public Task UpdateShopTotalOrderPaymentStatus(TotalOrders totalOrder, PaymentStatus paymentStatus)
    {
        totalOrder.PaymentStatus = paymentStatus;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The three distribution setters are independent: setting a user here does not change
    /// IsDistribution.
    /// </summary>
    public Task UpdateShopOrderGoodsFirstDistributionUserId(OrderGoods orderGoods, Guid userId)
    {
        orderGoods.FirstDistributionUserId = userId;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderGoodsSecondDistributionUserId(OrderGoods orderGoods, Guid userId)
    {
        orderGoods.SecondDistributionUserId = userId;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderGoodsIsDistribution(OrderGoods orderGoods, bool isDistribution)
    {
        orderGoods.IsDistribution = isDistribution;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderRemark(Orders order, string remark)
    {
        order.Remark = remark;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only this order's pay money changes. Its total order's TotalPayMoney is set separately
    /// through UpdateShopTotalOrderTotalPayMoney.
    /// </summary>
    public Task UpdateShopOrderTotalPayMoney(Orders order, decimal totalPayMoney)
    {
        order.TotalPayMoney = totalPayMoney;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderAdjustMoney(Orders order, decimal adjustMoney)
    {
        order.AdjustMoney = adjustMoney;
        return Task.CompletedTask;
    }

    public Task UpdateShopTotalOrderTotalPayMoney(TotalOrders totalOrder, decimal totalPayMoney)
    {
        totalOrder.TotalPayMoney = totalPayMoney;
        return Task.CompletedTask;
    }

    public Task UpdateShopTotalOrderAdjustMoney(TotalOrders totalOrder, decimal adjustMoney)
    {
        totalOrder.AdjustMoney = adjustMoney;
        return Task.CompletedTask;
    }

    /// <summary>
    /// ActualPrice is not split here. Order creation keeps MarketingAmount plus NormalAmount equal
    /// to ActualPrice, and each has its own setter below, so a caller changing the price sets those
    /// too.
    /// </summary>
    public Task UpdateShopOrderGoodsActualPrice(OrderGoods orderGoods, decimal actualPrice)
    {
        orderGoods.ActualPrice = actualPrice;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderGoodsMarketingAmount(OrderGoods orderGoods, decimal marketingAmount)
    {
        orderGoods.MarketingAmount = marketingAmount;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderGoodsNormalAmount(OrderGoods orderGoods, decimal normalAmount)
    {
        orderGoods.NormalAmount = normalAmount;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the goods line's after-sale state changes; its order's status is left as it is.
    /// </summary>
    public Task UpdateShopOrderGoodsAfterSaleStatus(OrderGoods orderGoods, AfterSaleStatus afterSaleStatus)
    {
        orderGoods.AfterSaleStatus = afterSaleStatus;
        return Task.CompletedTask;
    }
}
