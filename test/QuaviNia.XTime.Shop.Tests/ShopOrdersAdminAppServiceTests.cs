/*
 * Exercises the admin order service against the shared ShopFixture. Each test seeds an order with
 * OrderAsync, then calls AsAdmin so that the service sees a SiteCode header and a signed-in admin.
 * It then calls the service and reads rows back through ListAsync to check what was stored.
 * AsAdmin writes the header straight onto the fixture's IHttpContextAccessor, so the last call
 * wins for the rest of the test, and a test can drop the header by replacing the context. Where it
 * matters, a test checks both the returned Result or DTO and the stored order, total order, goods,
 * address or log rows.
 */
using Microsoft.AspNetCore.Http;
using QuaviNia.XTime.Shop.Domain.Users;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Dto.Admin;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The admin's orders: the list and one order (both for the site of the SiteCode header), status, remark, price,
/// address, closing, one user's orders.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopOrdersAdminAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopOrdersAdminAppService _service;

    public ShopOrdersAdminAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        // Resolved from the fixture in the constructor, so every test in this class calls the
        // service the fixture's container builds.
        _service = fixture.Get<IShopOrdersAdminAppService>();
    }

    /// <summary>A paid order of the buyer, with their user row and the order's address.</summary>
    private async Task<OrderSeed> OrderAsync(OrderStatus status, PaymentStatus paymentStatus = PaymentStatus.Paid)
    {
        // The order status comes from the caller. The payment status is set afterwards, since
        // CreateAsync is not given one here.
        var seed = await OrderSeed.CreateAsync(_fixture, status, DateTime.MinValue);
        seed.Order.PaymentStatus = paymentStatus;
        // Until UpdateAsync writes it, the payment status is only on the in-memory seed. The price
        // and cancel tests depend on Waitpayment being stored.
        await _fixture.UpdateAsync(seed.Order);
        // This row and the address below both carry 张三 and the same phone, so the list's UserName
        // and the detail's masked mobile are checked against these values.
        await _fixture.InsertAsync(new Users(seed.UserId) { Name = "张三", PhoneNumber = "13800000000" });
        // The address is stored with the unmasked phone, so the detail test can read it back and
        // show that masking touches only the returned DTO.
        await _fixture.InsertAsync(new OrderAddresses { OrderId = seed.Order.Id, UserName = "张三", Mobile = "13800000000", Address = "建国路1号", SaleStatus = SaleStatus.Normal });
        return seed;
    }

    /// <summary>Signs an admin in, calling with the site's header (synchronous, so that the caller keeps both).</summary>
    private IDisposable AsAdmin(string site)
    {
        // A new context on each call, so a header from an earlier AsAdmin in the same test does
        // not linger.
        var httpContext = new DefaultHttpContext();
        httpContext.Request.Headers["SiteCode"] = site;
        _fixture.Get<IHttpContextAccessor>().HttpContext = httpContext;
        // A new Guid on each call, so each AsAdmin signs in a different admin. The disposable
        // returned is the one SignIn gives.
        return _fixture.SignIn(Guid.NewGuid());
    }

    [Fact]
    public async Task The_list_shows_the_sites_orders_with_their_goods_and_needs_the_site_header()
    {
        var seed = await OrderAsync(OrderStatus.PendingDelivery);
        using var _ = AsAdmin(seed.Site);
        // The request takes the site's id while the header carries its code, so the id is looked
        // up by the seed's code.
        var siteId = (await _fixture.ListAsync<Sites>(x => x.Code == seed.Site)).Single().Id;
        // SearchType 1 with the order number as KeyWord narrows the page to this order.
        // EquipmentId 0 is tried first and null below, and both must still find the order.
        var input = new OrdersPageRequestDto { SiteId = siteId, EquipmentId = 0, SearchType = 1, KeyWord = seed.Order.No, MaxResultCount = 10 };

        // Single fails on zero or several rows. 苹果 is the goods name OrderSeed puts on its goods
        // line.
        var order = (await _service.GetOrdersPageAsync(input)).Items.Single();
        Assert.Equal((seed.Order.Id, "张三", "苹果"), (order.OrderId, order.UserName, order.ShopOrderGoodsDtos.Single().GoodsName));
        input.EquipmentId = null;
        Assert.Equal(seed.Order.Id, (await _service.GetOrdersPageAsync(input)).Items.Single().OrderId);
        (input.SearchType, input.KeyWord) = (0, null);
        // With the keyword cleared, only the site filter is left, so Single here relies on the
        // seed's site holding no other order.
        Assert.Equal(seed.Order.Id, (await _service.GetOrdersPageAsync(input)).Items.Single().OrderId);

        // A fresh context has no SiteCode header. The call must throw ArgumentException even
        // though input.SiteId still names the site.
        _fixture.Get<IHttpContextAccessor>().HttpContext = new DefaultHttpContext();
        await Assert.ThrowsAsync<ArgumentException>(() => _service.GetOrdersPageAsync(input));
    }

    [Fact]
    public async Task A_paid_order_is_finished_with_its_parcel_and_its_total_order_follows()
    {
        // A paid order at Ship, from which a finish is accepted once a parcel is given.
        var seed = await OrderAsync(OrderStatus.Ship);
        using var _ = AsAdmin(seed.Site);
        var courier = new LogisticsCompanies { Name = "顺丰速运", Code = "SF" };
        await _fixture.InsertAsync(courier);

        // Finishing with no OrderLogistics returns false instead of throwing.
        Assert.False((await _service.UpdateOrderStatusAsync(seed.Order.Id, new UpdateOrderStatusRequestDto { OrderStatus = OrderStatus.Finish })).Result);
        var parcel = new OrderLogisticsRequestDto { LogisticsId = courier.Id, LogisticsNo = "SF1000000001" };
        // The same request with one parcel succeeds. The parcel's LogisticsId points at the
        // courier row inserted above.
        Assert.True((await _service.UpdateOrderStatusAsync(seed.Order.Id, new UpdateOrderStatusRequestDto { OrderStatus = OrderStatus.Finish, OrderLogistics = new() { parcel } })).Result);

        // The request asks for Finish, but the order is stored as Completed.
        Assert.Equal(OrderStatus.Completed, (await _fixture.ListAsync<Orders>(x => x.Id == seed.Order.Id)).Single().Status);
        var totalOrder = (await _fixture.ListAsync<TotalOrders>(x => x.Id == seed.TotalOrder.Id)).Single();
        // With no other order under it, the total order is completed too and its delivery marked
        // DeliveryParent.
        Assert.Equal((OrderStatus.Completed, DeliveryStatus.DeliveryParent), (totalOrder.Status, totalOrder.DeliveryStatus));
        Assert.Equal("SF1000000001", (await _fixture.ListAsync<OrderLogistics>(x => x.OrderId == seed.Order.Id)).Single().LogisticsNo);
    }

    [Fact]
    public async Task The_total_order_of_two_is_finished_with_the_last_of_them_delivered()
    {
        var seed = await OrderAsync(OrderStatus.Ship);
        using var _ = AsAdmin(seed.Site);
        // The sibling shares the total order id, site, Ship status and Paid state, so the total
        // order now has two orders to wait on.
        var sibling = new Orders { No = seed.TotalOrder.TotalNo + "-2", TotalOrderId = seed.TotalOrder.Id, SiteCode = seed.Site, Status = OrderStatus.Ship, PaymentStatus = PaymentStatus.Paid };
        await _fixture.InsertAsync(sibling);
        var courier = new LogisticsCompanies { Name = "顺丰速运", Code = "SF" };
        await _fixture.InsertAsync(courier);
        // One request object serves both calls below, so both orders are finished with the same
        // parcel number.
        var finish = new UpdateOrderStatusRequestDto { OrderStatus = OrderStatus.Finish, OrderLogistics = new() { new OrderLogisticsRequestDto { LogisticsId = courier.Id, LogisticsNo = "SF1000000002" } } };

        Assert.True((await _service.UpdateOrderStatusAsync(seed.Order.Id, finish)).Result);
        // After the first finish the total order stays at Ship. Only the second finish moves it to
        // Completed.
        Assert.Equal(OrderStatus.Ship, (await _fixture.ListAsync<TotalOrders>(x => x.Id == seed.TotalOrder.Id)).Single().Status);
        Assert.True((await _service.UpdateOrderStatusAsync(sibling.Id, finish)).Result);
        Assert.Equal(OrderStatus.Completed, (await _fixture.ListAsync<TotalOrders>(x => x.Id == seed.TotalOrder.Id)).Single().Status);
    }

    [Fact]
    public async Task The_admin_changes_an_orders_remark_and_address_of_a_known_order()
    {
        var seed = await OrderAsync(OrderStatus.PendingDelivery);
        using var _ = AsAdmin(seed.Site);

        Assert.True((await _service.UpdateOrderRemarkAsync(seed.Order.Id, new UpdateOrderRemarkRequestDto { Remark = "加急" })).Result);
        // An unknown order id returns false rather than throwing.
        Assert.False((await _service.UpdateOrderRemarkAsync(Guid.NewGuid(), new UpdateOrderRemarkRequestDto { Remark = "加急" })).Result);
        // The address call returns nothing to assert, so its effect is read back below.
        await _service.UpdateOrderAddressAsync(seed.Order.Id, new UpdateOrderAddressRequestDto { UserName = "李四", Mobile = "13900000000", Address = "世纪大道1号" });

        Assert.Equal("加急", (await _fixture.ListAsync<Orders>(x => x.Id == seed.Order.Id)).Single().Remark);
        // Single shows the seeded address row was changed in place, not joined by a second row.
        Assert.Equal(("李四", "世纪大道1号"), (await _fixture.ListAsync<OrderAddresses>(x => x.OrderId == seed.Order.Id)).Select(x => (x.UserName, x.Address)).Single());
    }

    [Fact]
    public async Task An_unpaid_orders_new_price_is_shared_over_its_lines_and_logged_a_paid_one_keeps_its_price()
    {
        // An unpaid order at Pay with Waitpayment. The paid order further down is refused.
        var seed = await OrderAsync(OrderStatus.Pay, PaymentStatus.Waitpayment);
        using var _ = AsAdmin(seed.Site);
        // The order's AdjustBeforeMoney of 20 is what the price log must record as its before
        // value.
        seed.Order.AdjustBeforeMoney = 20M;
        await _fixture.UpdateAsync(seed.Order);
        // The pear's MarketingBeforeAmount of 5 is a third of its AdjustBeforeMoney of 15.
        var second = new OrderGoods { OrderId = seed.Order.Id, SiteCode = seed.Site, GoodsName = "梨", Count = 1, ActualPrice = 15M, AdjustBeforeMoney = 15M, MarketingBeforeAmount = 5M };
        // The seeded line gets 5 and the pear 15, so the lines' AdjustBeforeMoney adds up to the
        // order's 20.
        seed.Goods.AdjustBeforeMoney = 5M;
        await _fixture.UpdateAsync(seed.Goods);
        await _fixture.InsertAsync(second);

        // The new total of 10 is half of the 20 before.
        Assert.True((await _service.UpdateOrderPriceAsync(seed.Order.Id, new UpdateOrderPriceRequestDto { TotalPayMoney = 10M })).Result);

        var lines = await _fixture.ListAsync<OrderGoods>(x => x.OrderId == seed.Order.Id);
        // However the 10 is split, the lines' ActualPrice must add up to it exactly.
        Assert.Equal(10M, lines.Sum(x => x.ActualPrice));
        var pear = lines.Single(x => x.Id == second.Id);
        // The pear's new MarketingAmount keeps its one-third ratio to its new ActualPrice. The
        // two-decimal precision allows for rounding in the split.
        Assert.Equal(pear.ActualPrice / 3, pear.MarketingAmount, 2);
        Assert.Equal(10M, (await _fixture.ListAsync<TotalOrders>(x => x.Id == seed.TotalOrder.Id)).Single().TotalPayMoney);
        // One log row for the change, holding the order's 20 before and the 10 asked for.
        Assert.Equal((20M, 10M), (await _fixture.ListAsync<OrderAdjustPriceLog>(x => x.OrderId == seed.Order.Id)).Select(x => (x.BeforeMoney, x.AfterMoney)).Single());

        var paid = await OrderAsync(OrderStatus.PendingDelivery);
        // A second AsAdmin for the new seed's site. The earlier disposables stay live until the
        // method ends.
        using var __ = AsAdmin(paid.Site);
        Assert.False((await _service.UpdateOrderPriceAsync(paid.Order.Id, new UpdateOrderPriceRequestDto { TotalPayMoney = 1M })).Result);

        var unshared = await OrderAsync(OrderStatus.Pay, PaymentStatus.Waitpayment);
        using var ___ = AsAdmin(unshared.Site);
        // This unpaid order had no AdjustBeforeMoney set here, on neither its order nor its line,
        // and the change is refused.
        Assert.False((await _service.UpdateOrderPriceAsync(unshared.Order.Id, new UpdateOrderPriceRequestDto { TotalPayMoney = 1M })).Result);
        // The refused change leaves the order's TotalPayMoney at 20.
        Assert.Equal(20M, (await _fixture.ListAsync<Orders>(x => x.Id == unshared.Order.Id)).Single().TotalPayMoney);
    }

    [Fact]
    public async Task The_detail_masks_the_phones_without_saving_them()
    {
        var seed = await OrderAsync(OrderStatus.PendingDelivery);
        using var _ = AsAdmin(seed.Site);
        // PointDeductionMoney 3 is stored so the detail's two point fields can both be checked.
        seed.Order.PointDeductionMoney = 3M;
        await _fixture.UpdateAsync(seed.Order);
        // Called before any payment row exists, and the detail must already carry the one goods
        // line.
        Assert.Single((await _service.GetOrderAsync(seed.Order.Id)).ShopOrderGoodsDtos);
        // A payment row for the total order, so the second call reads the detail with a payment
        // present.
        await _fixture.InsertAsync(new OrderPayments { TotalOrderId = seed.TotalOrder.Id, TradeNo = "BF1", Status = PaymentStatus.Paid });

        var order = await _service.GetOrderAsync(seed.Order.Id);
        // The detail reports the 3 both as PointDeductionMoney and as IntegralDeductionPrice.
        Assert.Equal((3M, 3M), (order.PointDeductionMoney, order.IntegralDeductionPrice));

        // 13800000000 comes back as 138****0000: the first three and last four digits are kept and
        // the middle four starred.
        Assert.Equal(("138****0000", 1), (order.UserAddress.Mobile, order.ShopOrderGoodsDtos.Count));
        // The stored address and user phone stay unmasked, so masking happens only on the returned
        // DTO.
        Assert.Equal("13800000000", (await _fixture.ListAsync<OrderAddresses>(x => x.OrderId == seed.Order.Id)).Single().Mobile);
        Assert.Equal("13800000000", (await _fixture.ListAsync<Users>(x => x.Id == seed.UserId)).Single().PhoneNumber);
    }

    [Fact]
    public async Task An_unpaid_order_is_closed_once_with_its_total_order_by_status_or_directly()
    {
        // Two unpaid orders: seed is cancelled through the status call, direct through
        // CloseOrderAsync.
        var seed = await OrderAsync(OrderStatus.Pay, PaymentStatus.Waitpayment);
        using var _ = AsAdmin(seed.Site);
        var direct = await OrderAsync(OrderStatus.Pay, PaymentStatus.Waitpayment);
        var cancel = new UpdateOrderStatusRequestDto { OrderStatus = OrderStatus.Cancel };
        // A random MarketingId points at no marketing row, and with it the cancel is refused and
        // the order is left at Pay.
        seed.Goods.MarketingId = Guid.NewGuid();
        await _fixture.UpdateAsync(seed.Goods);
        Assert.False((await _service.UpdateOrderStatusAsync(seed.Order.Id, cancel)).Result);
        Assert.Equal(OrderStatus.Pay, (await _fixture.ListAsync<Orders>(x => x.Id == seed.Order.Id)).Single().Status);
        // A different admin signs in only to create the flash sale.
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // The site code in the title makes it unique, so the lookup below finds this test's
            // marketing.
            var title = "秒杀-" + seed.Site;
            Assert.True((await _fixture.Get<IShopMarketingAdminAppService>().CreateAsync(new ShopMarketingCreateDto { SiteCode = seed.Site, ChannelCode = seed.Channel, Title = title,
                Type = ShopMarketingType.FlashSale, GoodsJoinType = ShopMarketingGoodsJoinType.ShopGoodsPart, StartTime = DateTime.Now, EndTime = DateTime.Now.AddDays(1), Config = "{}", GoodsList = new() })).Result);
            seed.Goods.MarketingId = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == title)).Single().Id;
        }
        // Written back after the sign-in block, so the goods line now points at a real marketing
        // row.
        await _fixture.UpdateAsync(seed.Goods);

        // With a real MarketingId, the same cancel succeeds.
        Assert.True((await _service.UpdateOrderStatusAsync(seed.Order.Id, cancel)).Result);
        // CloseOrderAsync gives "ok" the first time and an empty string on the same order again,
        // so the order is closed only once.
        Assert.Equal("ok", await _service.CloseOrderAsync(direct.Order.Id));
        Assert.Equal("", await _service.CloseOrderAsync(direct.Order.Id));

        // Both ways of closing also cancel each order's total order.
        foreach (var closed in new[] { seed, direct })
        {
            Assert.Equal(OrderStatus.Cancel, (await _fixture.ListAsync<Orders>(x => x.Id == closed.Order.Id)).Single().Status);
            Assert.Equal(OrderStatus.Cancel, (await _fixture.ListAsync<TotalOrders>(x => x.Id == closed.TotalOrder.Id)).Single().Status);
        }
    }

    [Fact]
    public async Task A_users_orders_are_their_paid_orders_of_the_site_each_once()
    {
        var seed = await OrderAsync(OrderStatus.PendingDelivery);
        using var _ = AsAdmin(seed.Site);
        // A second goods line on the same order, beside the seeded 苹果.
        await _fixture.InsertAsync(new OrderGoods { OrderId = seed.Order.Id, SiteCode = seed.Site, GoodsName = "梨", Count = 1, ActualPrice = 5M });

        var page = await _service.GetUserOrdersPageFunctionAsync(new UserOrdersPageRequestDto { UserId = seed.UserId, MaxResultCount = 10 });

        // TotalCount 1 shows the order's two goods lines do not make it appear twice.
        Assert.Equal(1, page.TotalCount);
        // Names are sorted before comparing, so the order of lines in the DTO does not matter.
        Assert.Equal(new[] { "梨", "苹果" }, page.Items.Single().ShopOrderGoodsDtos.Select(x => x.GoodsName).OrderBy(x => x));
    }
}
