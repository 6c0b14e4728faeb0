/*
 * Checks parcel tracking and the courier list. Parcels are shipped through the admin order
 * service, then queried under the buyer's sign-in, and the tracking result is kept on the order's
 * logistics row. ShippedAsync runs one buyer through placing, paying and shipping. It sets the
 * SiteCode header on the shared HttpContextAccessor and signs an admin in only for the shipping
 * call. After-sale tracking reads the number and phone from one after-sale record, and only for a
 * record in the right state.
 */
using Microsoft.AspNetCore.Http;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.Logistic;
using QuaviNia.XTime.Site.Common;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Parcel tracking through the courier tracking stand-in (stubs/Courier, started by scripts/services.sh), whose
/// parcel SF1000000001 goes to a phone ending 0000, and the couriers.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopOrderLogisticAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopOrderLogisticAppService _service;

    public ShopOrderLogisticAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        // The service is resolved from the fixture's container once per test instance.
        _service = fixture.Get<IShopOrderLogisticAppService>();
    }

    /// <summary>A buyer (with the phone given) whose order of 2 is placed, paid and shipped by the shop's admin job.</summary>
    private async Task<(Guid UserId, Guid TotalOrderId)> ShippedAsync(string mobile)
    {
        var flow = new OrderFlow(_fixture);
        // The phone given here is what the tracking lookup is matched against.
        var buyer = await flow.BuyerAsync(mobile: mobile);
        var placed = await flow.PlaceAsync(buyer, OrderFlow.Order(buyer, 2));
        await flow.PayAsync(buyer, placed.TotalOrderId);
        // Each call inserts its own courier row. Only the id is used.
        var courier = new LogisticsCompanies { Name = "顺丰速运", Code = "SF" };
        await _fixture.InsertAsync(courier);
        var httpContext = new DefaultHttpContext();
        httpContext.Request.Headers["SiteCode"] = buyer.Seed.Site;
        // The admin order service reads the site from this header. The accessor is shared, so the
        // value stays set after this method returns.
        _fixture.Get<IHttpContextAccessor>().HttpContext = httpContext;
        // The placed total order has exactly one shop order, which is the one that gets shipped.
        var orderId = (await _fixture.ListAsync<Orders>(x => x.TotalOrderId == placed.TotalOrderId)).Single().Id;
        // The admin sign-in ends before the method returns, so the caller signs in as the buyer.
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            var parcel = new Order.Dto.Admin.OrderLogisticsRequestDto { LogisticsId = courier.Id, LogisticsNo = "SF1000000001" };
            // Finishing with a parcel records the tracking number against the order.
            Assert.True((await _fixture.Get<IShopOrdersAdminAppService>().UpdateOrderStatusAsync(orderId, new Order.Dto.Admin.UpdateOrderStatusRequestDto { OrderStatus = OrderStatus.Finish, OrderLogistics = new() { parcel } })).Result);
        }

        return (buyer.UserId, placed.TotalOrderId);
    }

    [Fact]
    public async Task A_parcel_the_shop_shipped_is_tracked_newest_step_first_and_kept_and_only_for_its_buyer()
    {
        // Both buyers get the same tracking number, but their phones differ.
        var (userId, totalOrderId) = await ShippedAsync("13800000000");
        var (refusedUserId, refusedTotalOrderId) = await ShippedAsync("13900001234");

        using (_fixture.SignIn(userId))
        {
            // A lookup by number with the mobile "1234" gives success false.
            Assert.False((await _service.GetShopOrderLogistic(new GetLogisticRequestDto { Number = "SF1000000001", Mobile = "1234" })).success);
            // The buyer's total order has one parcel. The courier's name comes from the courier
            // row that was inserted.
            var parcel = (await _service.GetTotalOrderLogisticAsync(totalOrderId)).Single();
            Assert.Equal(("SF1000000001", "顺丰速运"), (parcel.LogisticsNo, parcel.Logistic.LogisticsCompanyName));
            // The steps come newest first, so the signed-for step leads and the pickup step comes
            // last.
            Assert.Equal(new[] { "已签收，签收人：本人", "快件到达北京转运中心", "快件已揽收" }, parcel.Logistic.LogisticsTraceInfo.Select(x => x.Desc));
            // The other buyer's total order gives nothing to this buyer.
            Assert.Empty(await _service.GetTotalOrderLogisticAsync(refusedTotalOrderId));
        }

        var orderId = (await _fixture.ListAsync<Orders>(x => x.TotalOrderId == totalOrderId)).Single().Id;
        // The tracking result is saved into the order's logistics row, and that saved text
        // contains the number.
        Assert.Contains("SF1000000001", (await _fixture.ListAsync<OrderLogistics>(x => x.OrderId == orderId)).Single().LogisticsInfo);
        using (_fixture.SignIn(refusedUserId))
        {
            // Under its own buyer, the second order's parcel is listed, but it has no steps,
            // because that buyer's phone does not match the parcel's.
            Assert.Empty((await _service.GetTotalOrderLogisticAsync(refusedTotalOrderId)).Single().Logistic.LogisticsTraceInfo);
        }
    }

    [Fact]
    public async Task An_after_sale_parcel_is_tracked_only_for_its_own_case_in_a_parcel_state()
    {
        // A completed order, whose single line the after-sale case is about.
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.Completed, DateTime.Now);
        var afterSale = new AfterSalesOrders { TotalOrderId = seed.TotalOrder.Id, OrderId = seed.Order.Id, ShopOrderGoodsId = seed.Goods.Id, AfterSaleStatus = AfterSaleStatus.Invalid };
        using var _ = _fixture.SignIn(seed.UserId);
        // The insert runs under the buyer's sign-in.
        await _fixture.InsertAsync(afterSale);
        // The record whose state allows tracking. It carries the number and the phone for the
        // lookup.
        var sentBack = new AfterSalesOrderRecords { AfterSalesOrderId = afterSale.Id, AfterSaleStatus = AfterSaleStatus.Invalid, LogisticsNo = "YT2000000002", Mobile = "13900000000" };
        // A record of the same case with the same number but in the apply state. It carries no
        // phone.
        var applied = new AfterSalesOrderRecords { AfterSalesOrderId = afterSale.Id, AfterSaleStatus = AfterSaleStatus.AfterSaleApply, LogisticsNo = "YT2000000002" };
        await _fixture.InsertAsync(sentBack, applied);

        var tracked = await _service.GetAfterSaleOrderLogisticAsync(new GetAfterSaleOrderLogisticRequestDto { AfterSaleOrderId = afterSale.Id, AfterSaleOrderRecordId = sentBack.Id });
        // The record in a parcel state is tracked and returns its number and a status description.
        Assert.Equal(("YT2000000002", "运输中"), (tracked.LogisticsNo, tracked.Logistic.LogisticsStatusDesc));
        // A record in the apply state is not tracked: the result's LogisticsNo is null.
        Assert.Null((await _service.GetAfterSaleOrderLogisticAsync(new GetAfterSaleOrderLogisticRequestDto { AfterSaleOrderId = afterSale.Id, AfterSaleOrderRecordId = applied.Id })).LogisticsNo);
    }

    [Fact]
    public async Task The_couriers_are_listed_by_name_in_their_order()
    {
        var site = await _fixture.CreateSiteAsync();
        // Six hex characters of a Guid make the keyword unique to this test.
        var name = "速运" + Guid.NewGuid().ToString("N")[..6];
        // B is inserted first with Sort 2 and A second with Sort 1, so the order returned cannot
        // come from insertion.
        await _fixture.InsertAsync(new LogisticsCompanies { Name = name + "B", Code = "B", Sort = 2 }, new LogisticsCompanies { Name = name + "A", Code = "A", Sort = 1 });
        using var _ = _fixture.SignIn(Guid.NewGuid());

        var page = await _service.GetLogisticsPageAsync(new GetLogisticsPageRequestDto { SiteCode = site, Keyword = name, PageIndex = 1, PageSize = 10 });

        // The page is ordered by Sort, giving A before B.
        Assert.Equal(new[] { "A", "B" }, page.Items.Select(x => x.Code));
        // A site code that matches no site gives an empty page.
        Assert.Empty((await _service.GetLogisticsPageAsync(new GetLogisticsPageRequestDto { SiteCode = "no-such-site", Keyword = name, PageIndex = 1, PageSize = 10 })).Items);
    }
}
