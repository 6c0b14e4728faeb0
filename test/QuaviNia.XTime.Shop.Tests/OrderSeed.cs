/*
 * Builds a paid one-item order for a test: a fresh site and channel, then a total order, its one
 * sub-order and one goods line, all with the status and finish time the caller gives. The rows are
 * inserted parent first, because each child stores its parent's Id or number. Every row from the
 * total order on is inserted while signed in as a new random buyer, and the returned record gives
 * later jobs that buyer and the rows.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// A paid order of one item, the buyer's (its creator), that the order jobs have taken to the state given, for the
/// jobs that come after.
/// </summary>
public sealed record OrderSeed(string Site, string Channel, Guid UserId, TotalOrders TotalOrder, Orders Order, OrderGoods Goods)
{
    /// <summary>
    /// payMoney is the total amount, the amount paid and the line's ActualPrice together. With the
    /// default of 20, the line is Count 2 at Price 10, so the price and the paid amount agree.
    /// </summary>
    public static async Task<OrderSeed> CreateAsync(ShopFixture fixture, OrderStatus status, DateTime finishTime, decimal payMoney = 20M)
    {
        // The channel code is "ch-" and the first 8 hex digits of a new Guid, so each seed has its
        // own channel on its own new site.
        var (site, channel, userId) = (await fixture.CreateSiteAsync(), "ch-" + Guid.NewGuid().ToString("N")[..8], Guid.NewGuid());
        var siteId = (await fixture.ListAsync<Sites>(x => x.Code == site)).Single().Id;
        await fixture.InsertAsync(new Channels { SiteId = siteId, Code = channel });
        var totalOrder = new TotalOrders
        {
            TotalNo = "T" + Guid.NewGuid().ToString("N")[..12], SiteCode = site, ChannelCode = channel, Status = status, PaymentStatus = PaymentStatus.Paid,
            TotalAmount = payMoney, TotalPayMoney = payMoney, FinishTime = finishTime
        };
        // Everything inserted from here until the method returns runs as userId.
        using var _ = fixture.SignIn(userId);
        await fixture.InsertAsync(totalOrder);
        // The sub-order number is the total number with "-1" added, for example T plus 12 hex
        // digits plus -1.
        var order = new Orders { No = totalOrder.TotalNo + "-1", TotalOrderId = totalOrder.Id, SiteCode = site, Status = status, PaymentStatus = PaymentStatus.Paid, TotalPayMoney = payMoney, FinishTime = finishTime };
        await fixture.InsertAsync(order);
        var goods = new OrderGoods
        {
            OrderId = order.Id, OrderNo = order.No, SiteCode = site, UserId = userId, GoodsId = Guid.NewGuid(), GoodsName = "苹果", SKUId = Guid.NewGuid(), SKUName = "1kg",
            Count = 2, NormalCount = 2, Price = 10M, ActualPrice = payMoney, OrderStatus = status
        };
        await fixture.InsertAsync(goods);
        return new OrderSeed(site, channel, userId, totalOrder, order, goods);
    }
}
