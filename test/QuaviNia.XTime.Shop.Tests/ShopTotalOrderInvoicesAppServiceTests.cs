/*
 * Tests the buyer-facing and shop-admin invoice services for completed total orders against the
 * shared ShopFixture. Each test seeds its own orders with OrderSeed, signs a user in through a
 * disposable scope, and checks the Result flags, amounts and statuses the services return. The
 * first test follows the buyer: the amount refunds leave, one live request at a time, editing, and
 * the status moves a buyer may make. The second has the shop find a request by order number and
 * reject it, then reads the stored row to confirm it.
 */
using QuaviNia.XTime.Common.Enum.Invoice;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopTotalOrderInvoice;
using AdminDto = QuaviNia.XTime.Shop.Order.Dto.Admin;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Invoices of completed total orders, asked for by the buyer and handled by the shop.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopTotalOrderInvoicesAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopTotalOrderInvoicesAppService _service;

    public ShopTotalOrderInvoicesAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        // xUnit builds a new instance of this class for every test, but the collection fixture and
        // its data are shared, so each test seeds its own orders.
        _service = fixture.Get<IShopTotalOrderInvoicesAppService>();
    }

    /// <summary>
    /// Only the amount varies between calls, so each request differs just in how it compares with
    /// the invoiceable amount.
    /// </summary>
    private static ShopTotalOrderInvoiceRequestDto Request(OrderSeed seed, decimal amount) => new()
    {
        SiteCode = seed.Site, ChannelCode = seed.Channel, TotalOrderId = seed.TotalOrder.Id, InvoiceAmount = amount, InvoiceType = InvoiceType.Electronic,
        TaxInvoiceType = TaxInvoiceType.Ordinary, InvoiceTitleType = InvoiceTitleType.Personal, Title = "张三", Email = "z@example.com"
    };

    [Fact]
    public async Task A_completed_order_is_invoiced_for_what_refunds_left_once_at_a_time()
    {
        // A finished order of 100 is the one invoiced. The shipped order below is only there to
        // show that an unfinished order has no invoiceable amount.
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.Finish, DateTime.Now, 100M);
        var shipped = await OrderSeed.CreateAsync(_fixture, OrderStatus.Shipped, DateTime.MinValue);
        using var _ = _fixture.SignIn(seed.UserId);
        // The refunded after-sale takes 30 off the amount, and the revoked one of 50 is ignored:
        // 100 - 30 = 70.
        await _fixture.InsertAsync(
            new AfterSalesOrders { TotalOrderId = seed.TotalOrder.Id, AfterSaleStatus = AfterSaleStatus.款项实际已全额退回, AfterSaleType = AfterSaleType.RefundOnly, RefundMoney = 30M },
            new AfterSalesOrders { TotalOrderId = seed.TotalOrder.Id, AfterSaleStatus = AfterSaleStatus.Revoked, AfterSaleType = AfterSaleType.RefundOnly, RefundMoney = 50M });

        Assert.Equal(70M, (await _service.ShopTotalOrderInvoiceAmountAsync(new ShopTotalOrderInvoiceAmountRequestDto { TotalOrderId = seed.TotalOrder.Id })).InvoiceAmount);
        // 100 is more than the 70 left, so it is refused. Exactly 70 is accepted, and a second 70
        // is refused while the first request is still live.
        Assert.False((await _service.ShopTotalOrderInvoiceAsync(Request(seed, 100M))).Result);
        Assert.True((await _service.ShopTotalOrderInvoiceAsync(Request(seed, 70M))).Result);
        Assert.False((await _service.ShopTotalOrderInvoiceAsync(Request(seed, 70M))).Result);
        using (_fixture.SignIn(shipped.UserId))
        {
            // An order that is not finished yields null rather than zero.
            Assert.Null((await _service.ShopTotalOrderInvoiceAmountAsync(new ShopTotalOrderInvoiceAmountRequestDto { TotalOrderId = shipped.TotalOrder.Id })).InvoiceAmount);
        }

        // Single holds only because this buyer has filed just one request.
        var invoice = (await _service.ShopTotalOrderInvoicePageAsync(new ShopTotalOrderInvoicePageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, PageIndex = 1, PageSize = 10 })).Items.Single();
        Assert.True((await _service.UpdateShopTotalOrderInvoiceAsync(invoice.Id, new UpdateShopTotalOrderInvoiceRequestDto { InvoiceTitleType = InvoiceTitleType.Company, Title = "某某公司", TaxpayerNo = "9111" })).Result);
        var info = await _service.ShopTotalOrderInvoiceInfoAsync(invoice.Id);
        Assert.Equal(("某某公司", "9111", 70M), (info.Title, info.TaxpayerNo, info.InvoiceAmount));
        // The buyer may not mark the request Success but may reject it. Once it is rejected, it no
        // longer blocks a new 70 request.
        Assert.False((await _service.UpdateShopTotalOrderInvoiceStatusAsync(invoice.Id, new UpdateShopTotalOrderInvoiceStatusRequestDto { InvoiceStatus = InvoiceStatus.Success })).Result);
        Assert.True((await _service.UpdateShopTotalOrderInvoiceStatusAsync(invoice.Id, new UpdateShopTotalOrderInvoiceStatusRequestDto { InvoiceStatus = InvoiceStatus.Rejected })).Result);
        Assert.True((await _service.ShopTotalOrderInvoiceAsync(Request(seed, 70M))).Result);
        // The new request is live, so the rejected one may not be reopened.
        Assert.False((await _service.UpdateShopTotalOrderInvoiceStatusAsync(invoice.Id, new UpdateShopTotalOrderInvoiceStatusRequestDto { InvoiceStatus = InvoiceStatus.Processing })).Result);
    }

    [Fact]
    public async Task The_shop_finds_invoices_by_order_number_and_moves_them_but_not_to_issued()
    {
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.Completed, DateTime.Now);
        using (_fixture.SignIn(seed.UserId))
        {
            // The buyer signs in only to file the request. The shop then works under an unrelated
            // signed-in user.
            Assert.True((await _service.ShopTotalOrderInvoiceAsync(Request(seed, 20M))).Result);
        }
        var admin = _fixture.Get<IShopTotalOrderInvoicesAdminAppService>();
        using var _ = _fixture.SignIn(Guid.NewGuid());

        // The keyword matches the total order number. Filtering by Processing finds the new
        // request, so requests start in that status.
        var page = await admin.ShopTotalOrderInvoicePageAsync(new AdminDto.ShopTotalOrderInvoicePageRequestDto
        {
            SiteCode = seed.Site, ChannelCode = seed.Channel, Keyword = seed.TotalOrder.TotalNo, InvoiceStatus = InvoiceStatus.Processing, PageIndex = 1, PageSize = 10
        });
        var id = page.Items.Single().Id;
        Assert.Equal(seed.UserId, (await admin.ShopTotalOrderInvoiceAsync(id)).UserId);
        // Like the buyer, the shop may not move the request to Success, but it may reject it. The
        // final read goes to the table to show the change was saved.
        Assert.False((await admin.ShopTotalOrderInvoiceStatusAsync(id, new AdminDto.ShopTotalOrderInvoiceStatusRequestDto { InvoiceStatus = InvoiceStatus.Success })).Result);
        Assert.True((await admin.ShopTotalOrderInvoiceStatusAsync(id, new AdminDto.ShopTotalOrderInvoiceStatusRequestDto { InvoiceStatus = InvoiceStatus.Rejected })).Result);
        Assert.Equal(InvoiceStatus.Rejected, (await _fixture.ListAsync<TotalOrderInvoices>(x => x.Id == id)).Single().InvoiceStatus);
    }
}
