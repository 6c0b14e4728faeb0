using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Changes total orders, their orders and order goods; the caller saves them through their repositories.
/// </summary>
public class TotalOrderManager : DomainService
{
    public Task UpdateShopOrderStatus(Orders order, OrderStatus status)
    {
        order.Status = status;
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

    public Task UpdateShopTotalOrderStatus(TotalOrders totalOrder, OrderStatus status)
    {
        totalOrder.Status = status;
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

    public Task UpdateShopTotalOrderFinishTime(TotalOrders totalOrder, DateTime finishTime)
    {
        totalOrder.FinishTime = finishTime;
        return Task.CompletedTask;
    }

    public Task UpdateShopOrderGoodsOrderStatus(OrderGoods orderGoods, OrderStatus status)
    {
        orderGoods.OrderStatus = (int)status;
        return Task.CompletedTask;
    }
}
