/*
 * Exercises the after-sale flow on seeded orders. A buyer applies to refund, return or exchange a
 * line. The shop moves the case through its states and confirms or closes the split refund queued
 * with the payment provider, whose notice then settles it. The mall's signed callbacks open system
 * refund cases or deliver the shop order. Helpers sign in as the buyer or as a fresh admin, insert
 * a paid payment row whose trade number is "BF-" plus the total number, and buy the order at the
 * mall for a trade id. Each test reads the stored rows back through the fixture to check what the
 * services wrote.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Shop.Common;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.LinkedMall.Dto.Admin;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder;
using QuaviNia.XTime.Site.Application;
using Volo.Abp.MultiTenancy;
using AdminDto = QuaviNia.XTime.Shop.Order.Dto.Admin;
using Records = QuaviNia.XTime.Shop.Order.AfterSalesOrderRecords;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// After-sale cases of a seeded paid order (one item, 2 at 20 in all): the buyer's application, list and moves,
/// the shop's check and BaoFu split refund (the stand-in of stubs/BaoFu), and the system cases of a failed mall
/// purchase (the stand-in mall of stubs/AlibabaCloud).
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopAfterSalesOrdersAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopAfterSalesOrdersAppService _service;
    private readonly IShopAfterSalesOrdersAdminAppService _admin;

    public ShopAfterSalesOrdersAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopAfterSalesOrdersAppService>();
        _admin = fixture.Get<IShopAfterSalesOrdersAdminAppService>();
    }

    /// <summary>
    /// Builds an application for the whole line. SkuCount 2 matches the seeded line of two units,
    /// so a refund of 20 is the full amount and anything above it is over the limit.
    /// </summary>
    private static CreateShopAfterSalesOrderRequestDto Request(OrderSeed seed, AfterSaleType type, decimal refundMoney) => new()
    {
        SiteCode = seed.Site, ChannelCode = seed.Channel, OrderId = seed.Order.Id, OrderGoodsId = seed.Goods.Id, SkuId = seed.Goods.SKUId, SkuCount = 2,
        AfterSaleType = type, AfterSaleGoodsStatus = AfterSaleGoodsStatus.NotReceived, AfterSaleReason = "不想要了", Message = "请退款", RefundMoney = refundMoney
    };

    /// <summary>The buyer applies for the whole item; the service's answer.</summary>
    private async Task<bool> ApplyAsync(OrderSeed seed, AfterSaleType type, decimal refundMoney = 20M)
    {
        // Applies as the buyer. Tests later compare the case's creator with this user id, and read
        // the boolean answer instead of catching errors.
        using var _ = _fixture.SignIn(seed.UserId);
        return (await _service.ShopCreateAfterSalesOrderAsync(new ShopCreateAfterSalesOrderRequestDto { AfterSalesOrderRequestDto = Request(seed, type, refundMoney) })).Result;
    }

    /// <summary>A seeded order paid through BaoFu (its payment row), its item applied for; the case.</summary>
    private async Task<(OrderSeed Seed, AfterSalesOrders Case)> OpenAsync(OrderStatus status, AfterSaleType type)
    {
        // The paid payment row is inserted before applying, so the case is opened against a paid
        // order. Its trade number follows the same "BF-" plus total-number form that the system
        // refund path is later given.
        var seed = await OrderSeed.CreateAsync(_fixture, status, DateTime.MinValue);
        await _fixture.InsertAsync(new OrderPayments { TotalOrderId = seed.TotalOrder.Id, TradeNo = "BF-" + seed.TotalOrder.TotalNo, Amount = 2000, Status = PaymentStatus.Paid, PayTime = DateTime.Now });
        Assert.True(await ApplyAsync(seed, type));
        // The case is read back by order id; the Single in CaseAsync also proves that exactly one
        // case was created.
        return (seed, await CaseAsync(seed));
    }

    /// <summary>
    /// Fails the test unless the order has exactly one after-sale case.
    /// </summary>
    private async Task<AfterSalesOrders> CaseAsync(OrderSeed seed) => Assert.Single(await _fixture.ListAsync<AfterSalesOrders>(x => x.OrderId == seed.Order.Id));

    /// <summary>
    /// Signs a mall callback with the run's key over the text LinkedMall.Verify checks: the non-null fields but
    /// signature and signatureMethod, keys sorted, k=v joined with &amp;.
    /// </summary>
    private string Sign(object callback) => Convert.ToBase64String(_fixture.LinkedMallKey.SignData(Encoding.UTF8.GetBytes(string.Join("&",
        Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(callback))
            .Where(x => x.Value != null && x.Key is not ("signature" or "signatureMethod")).OrderBy(x => x.Key).Select(x => $"{x.Key}={x.Value}"))),
        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

    /// <summary>
    /// Signs in a fresh user id, tied to no seeded buyer, for the calls made as the shop.
    /// </summary>
    private IDisposable Admin() => _fixture.SignIn(Guid.NewGuid());

    /// <summary>The order's total bought at the mall (item 60001, SKU 600011); the trade id.</summary>
    private async Task<string> BuyAtMallAsync(OrderSeed seed)
    {
        using var _ = _fixture.SignIn(seed.UserId);
        var tradeId = await _fixture.Get<IShopLinkedMallAppService>().ApplyCreateDistributionOrderAsync(new CreateDistributionOrderRequestDto
        {
            TotalNo = seed.TotalOrder.TotalNo, UserId = seed.UserId, ProvinceName = "北京市", CityName = "北京市", CountyName = "朝阳区",
            UserName = "张三", Mobile = "13800000000", Address = "建国路1号",
            GoodSkuInfo = new List<GoodSkuInfoDto> { new() { LMItemId = "60001", LMSkuId = 600011, SkuCount = 2, CostPrice = 19.99M } }
        });
        Assert.False(string.IsNullOrEmpty(tradeId));
        return tradeId;
    }

    [Fact]
    public async Task An_item_offers_the_after_sales_of_its_order_state_and_a_part_refund_is_its_share()
    {
        var pending = await OrderSeed.CreateAsync(_fixture, OrderStatus.PendingDelivery, DateTime.MinValue);
        // As the order job writes a line without a promotion (the refund share is taken from NormalAmount).
        pending.Goods.NormalAmount = pending.Goods.ActualPrice;
        await _fixture.UpdateAsync(pending.Goods);
        var delivered = await OrderSeed.CreateAsync(_fixture, OrderStatus.Delivered, DateTime.MinValue);

        using (_fixture.SignIn(pending.UserId))
        {
            // An order waiting for delivery offers only a refund, while the delivered order
            // checked below also offers return and exchange.
            Assert.Equal(new[] { AfterSaleType.RefundOnly }, (await _service.GetAfterSaleTypeAsync(new AfterSaleTypeRequestDto { OrderGoodsId = pending.Goods.Id })).AfterSaleType.Select(x => x.AfterSaleType));
            // Asks for one of the line's two units. With NormalAmount set to the line's 20, the
            // share is 20 / 2 × 1 = 10.00.
            var money = await _service.OrderGoodRefundMoneyAsync(new OrderGoodRefundMoneyRequestDto { OrderId = pending.Order.Id, OrderGoodsId = pending.Goods.Id, SkuId = pending.Goods.SKUId, SkuCount = 1 });
            Assert.Equal(10.00M, money.RefundMoney);
        }

        using (_fixture.SignIn(delivered.UserId))
        {
            Assert.Equal(new[] { AfterSaleType.RefundOnly, AfterSaleType.ReturnAndRefund, AfterSaleType.Exchange },
                (await _service.GetAfterSaleTypeAsync(new AfterSaleTypeRequestDto { OrderGoodsId = delivered.Goods.Id })).AfterSaleType.Select(x => x.AfterSaleType));
            // Asked under the delivered order's sign-in, the pending order's line offers no type
            // at all.
            Assert.Empty((await _service.GetAfterSaleTypeAsync(new AfterSaleTypeRequestDto { OrderGoodsId = pending.Goods.Id })).AfterSaleType);
        }
    }

    [Fact]
    public async Task A_refund_is_applied_for_once_within_what_the_item_allows_and_asks_BaoFu_for_the_split_refund()
    {
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.PendingDelivery, DateTime.MinValue);
        await _fixture.InsertAsync(new OrderPayments { TotalOrderId = seed.TotalOrder.Id, TradeNo = "BF-" + seed.TotalOrder.TotalNo, Amount = 2000, Status = PaymentStatus.Paid, PayTime = DateTime.Now });

        // 20.01 exceeds the 20 the line allows, so the application is refused and no case row is
        // written.
        Assert.False(await ApplyAsync(seed, AfterSaleType.RefundOnly, 20.01M));
        Assert.Empty(await _fixture.ListAsync<AfterSalesOrders>(x => x.OrderId == seed.Order.Id));
        // The full 20 is accepted; a second application for the same line is then refused while
        // the first case exists.
        Assert.True(await ApplyAsync(seed, AfterSaleType.RefundOnly));
        Assert.False(await ApplyAsync(seed, AfterSaleType.RefundOnly));

        var afterSale = await CaseAsync(seed);
        // The new case waits for audit, is not refunded yet, asks for the full 20 and is created
        // by the buyer.
        Assert.Equal((AfterSaleStatus.WaitAudited, RefundStatus.NotRefund, 20M, seed.UserId), (afterSale.AfterSaleStatus, afterSale.RefundStatus, afterSale.RefundMoney, afterSale.CreatorId.Value));
        Assert.Equal("苹果", Assert.Single(await _fixture.ListAsync<AfterSalesOrderGoods>(x => x.AfterSalesOrderId == afterSale.Id)).GoodsName);
        // Opening the case writes exactly one record in the waiting-for-audit state, and marks the
        // order line with the same state.
        Assert.Equal(AfterSaleStatus.WaitAudited, Assert.Single(await _fixture.ListAsync<Records>(x => x.AfterSalesOrderId == afterSale.Id)).AfterSaleStatus);
        Assert.Equal(AfterSaleStatus.WaitAudited, (await _fixture.ListAsync<OrderGoods>(x => x.Id == seed.Goods.Id)).Single().AfterSaleStatus);
        // Applying also queues a pending split refund, keyed by the case number as refund trade id
        // and carrying the total order and the 20. Its refund order id is what later confirm,
        // close and notice calls refer to, so it must be set.
        var apply = Assert.Single(await _fixture.ListAsync<OrderPaySplitRefundApply>(x => x.AfterSaleOrderId == afterSale.Id));
        Assert.Equal((OrderPaySplitRefundApplyStatus.Pending, afterSale.No, seed.TotalOrder.Id, 20M), (apply.Status, apply.RefundTradeId, apply.TotalOrderId, apply.RefundAmount));
        Assert.False(string.IsNullOrEmpty(apply.RefundOrderId));

        // An order still waiting for payment. Applying against it must fail even though the rest
        // of the request is valid.
        var unpaid = new Orders { No = seed.Order.No + "-2", SiteCode = seed.Site, Status = OrderStatus.WaitForPayment, PaymentStatus = PaymentStatus.Waitpayment };
        using var _ = _fixture.SignIn(seed.UserId);
        await _fixture.InsertAsync(unpaid);
        var request = Request(seed, AfterSaleType.RefundOnly, 20M);
        request.OrderId = unpaid.Id;
        Assert.False((await _service.CreateShopAfterSalesOrderAsync(request)).Result);

        var delivered = await OrderSeed.CreateAsync(_fixture, OrderStatus.Delivered, DateTime.MinValue);
        using var __ = _fixture.SignIn(delivered.UserId);
        var exchange = Request(delivered, AfterSaleType.Exchange, 0M);
        // An address id that matches no stored address. The exchange is refused, and the line's
        // after-sale status stays as seeded.
        exchange.UserAddressesId = Guid.NewGuid();
        Assert.False((await _service.CreateShopAfterSalesOrderAsync(exchange)).Result);
        Assert.Equal(delivered.Goods.AfterSaleStatus, (await _fixture.ListAsync<OrderGoods>(x => x.Id == delivered.Goods.Id)).Single().AfterSaleStatus);
    }

    [Fact]
    public async Task My_ongoing_case_is_listed_and_shown_with_its_goods_and_steps()
    {
        var (seed, afterSale) = await OpenAsync(OrderStatus.PendingDelivery, AfterSaleType.RefundOnly);
        using var _ = _fixture.SignIn(seed.UserId);

        // A local builder, so the same ongoing-cases query runs both for the real site and for a
        // site code that matches nothing.
        AfterSalesOrderPageRequestDto Page(string site) => new() { SiteCode = site, ChannelCode = seed.Channel, AfterSaleOrderListStatus = AfterSaleOrderListStatus.Ongoing, PageIndex = 1, PageSize = 10 };
        var listed = Assert.Single((await _service.GetAfterSalesOrderPageAsync(Page(seed.Site))).Items);
        Assert.Equal((afterSale.Id, "苹果"), (listed.Id, listed.AfterSalesOrderGood.GoodsName));
        Assert.Empty((await _service.GetAfterSalesOrderPageAsync(Page("no-such-site"))).Items);

        var detail = await _service.GetAfterSalesOrdersAsync(afterSale.Id);
        // The detail carries the case number, the waiting state, the applied count of 2, and one
        // record made by the customer.
        Assert.Equal((afterSale.No, AfterSaleStatus.WaitAudited, 2), (detail.No, detail.AfterSaleStatus, detail.AfterSalesOrderGood.Count));
        Assert.Equal(OperatorType.Customer, Assert.Single(detail.AfterSalesOrderRecords).OperatorType);
    }

    [Fact]
    public async Task I_send_the_goods_back_and_cancel_my_case_but_no_one_else_can_move_it()
    {
        var (seed, afterSale) = await OpenAsync(OrderStatus.Delivered, AfterSaleType.ReturnAndRefund);
        using (Admin())
        {
            // The shop first moves the return case to waiting for the goods; the buyer's steps
            // below start from that state.
            Assert.True((await _admin.AfterSaleStatusChangeAsync(afterSale.Id, new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.WaitSendGood })).Result);
        }

        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // A user other than the buyer cannot move the case; the cancel is answered with false.
            Assert.False((await _service.AfterSaleStatusChangeAsync(afterSale.Id, new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.Cancel })).Result);
        }

        using var _ = _fixture.SignIn(seed.UserId);
        // Reporting the parcel stores the logistics id and the tracking number in a new record of
        // the case.
        var parcel = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.ReturnGoodlogistics, LogisticsId = Guid.NewGuid(), LogisticsNo = "SF3000000003" };
        Assert.True((await _service.AfterSaleStatusChangeAsync(afterSale.Id, parcel)).Result);
        Assert.Contains(await _fixture.ListAsync<Records>(x => x.AfterSalesOrderId == afterSale.Id), r => r.AfterSaleStatus == AfterSaleStatus.ReturnGoodlogistics && r.LogisticsNo == "SF3000000003");

        // The buyer can still cancel after sending the goods back, and the case then appears in
        // the cancelled list.
        Assert.True((await _service.AfterSaleStatusChangeAsync(afterSale.Id, new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.Cancel })).Result);
        Assert.Equal(AfterSaleStatus.Cancel, (await CaseAsync(seed)).AfterSaleStatus);
        var cancelled = await _service.GetAfterSalesOrderPageAsync(new AfterSalesOrderPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, AfterSaleOrderListStatus = AfterSaleOrderListStatus.Cancel, PageIndex = 1, PageSize = 10 });
        Assert.Equal(afterSale.Id, Assert.Single(cancelled.Items).Id);
    }

    [Fact]
    public async Task A_confirmed_BaoFu_refund_finishes_the_case_and_its_success_notice_is_taken_once()
    {
        var (_, afterSale) = await OpenAsync(OrderStatus.PendingDelivery, AfterSaleType.RefundOnly);
        // The split refund queued when the case was opened. Its refund order id links the confirm
        // call and the provider's notice.
        var apply = Assert.Single(await _fixture.ListAsync<OrderPaySplitRefundApply>(x => x.AfterSaleOrderId == afterSale.Id));

        using (Admin())
        {
            var confirm = new AdminDto.OrderAfterSaleStatusChangeRequestDto
            {
                AfterSaleStatusChangeRequestDto = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.PrepareRefund },
                RefundConfirmRequestDto = new RealTimeIndependentAccountRefundConfirmRequestDto { RefundOrderId = apply.RefundOrderId }
            };
            // Confirming with PrepareRefund marks the case finished and refunded at once. The
            // refund row stays refunding, and the application moves to processing until the notice
            // arrives.
            Assert.True((await _admin.AfterSaleStatusChangeAsync(afterSale.Id, confirm)).Result);
        }

        var refunded = (await _fixture.ListAsync<AfterSalesOrders>(x => x.Id == afterSale.Id)).Single();
        Assert.Equal((AfterSaleStatus.FinishRefund, RefundStatus.Refunded), (refunded.AfterSaleStatus, refunded.RefundStatus));
        var refund = Assert.Single(await _fixture.ListAsync<AfterSalesOrderRefund>(x => x.AfterSalesOrderId == afterSale.Id));
        Assert.Equal((RefundStatus.Refunding, apply.RefundOrderId, 20M), (refund.RefundStatus, refund.RefundOrderId, refund.RefundMoney));
        Assert.Equal(OrderPaySplitRefundApplyStatus.Processing, (await _fixture.ListAsync<OrderPaySplitRefundApply>(x => x.Id == apply.Id)).Single().Status);

        // The notice is handled with nobody signed in.
        using var _ = _fixture.SignIn(null);
        // The notice has status S and is matched to the application by both its refund trade id
        // and its refund order id.
        var notice = new AfterSaleOrderPaySplitRefundCallBackRequestDto { RefundTradeId = apply.RefundTradeId, RefundOrderId = apply.RefundOrderId, RefundStatus = "S" };
        var taken = await _service.AfterSaleOrderPaySplitRefundCallBackAsync(notice);
        // The answer carries the id of the case that the application belongs to.
        Assert.Equal((true, afterSale.Id), (taken.Result, taken.AfterSaleOrderId));
        Assert.Equal(OrderPaySplitRefundApplyStatus.Successful, (await _fixture.ListAsync<OrderPaySplitRefundApply>(x => x.Id == apply.Id)).Single().Status);
        Assert.Equal(RefundStatus.Refunded, (await _fixture.ListAsync<AfterSalesOrderRefund>(x => x.Id == refund.Id)).Single().RefundStatus);
        // The same notice sent again is refused once the application has succeeded.
        Assert.False((await _service.AfterSaleOrderPaySplitRefundCallBackAsync(notice)).Result);
    }

    [Fact]
    public async Task A_refund_of_an_unknown_application_is_rejected_and_closing_the_case_cancels_its_application()
    {
        var (_, afterSale) = await OpenAsync(OrderStatus.PendingDelivery, AfterSaleType.RefundOnly);
        var apply = Assert.Single(await _fixture.ListAsync<OrderPaySplitRefundApply>(x => x.AfterSaleOrderId == afterSale.Id));
        using var _ = Admin();

        // The call reports true even though the refund order id matches no application. The case
        // ends rejected instead, and no refund row is written.
        Assert.True((await _admin.AfterSaleStatusChangeAsync(afterSale.Id, new AdminDto.OrderAfterSaleStatusChangeRequestDto
        {
            AfterSaleStatusChangeRequestDto = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.PrepareRefund },
            RefundConfirmRequestDto = new RealTimeIndependentAccountRefundConfirmRequestDto { RefundOrderId = "RF-no-such-application" }
        })).Result);
        Assert.Equal(AfterSaleStatus.AuditRejected, (await _fixture.ListAsync<AfterSalesOrders>(x => x.Id == afterSale.Id)).Single().AfterSaleStatus);
        Assert.Empty(await _fixture.ListAsync<AfterSalesOrderRefund>(x => x.AfterSalesOrderId == afterSale.Id));

        // Closing the refund with the real refund order id cancels the queued application and
        // leaves the case closed.
        Assert.True((await _admin.AfterSaleStatusChangeAsync(afterSale.Id, new AdminDto.OrderAfterSaleStatusChangeRequestDto
        {
            AfterSaleStatusChangeRequestDto = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.RefundClose },
            RefundCancelRequestDto = new RealTimeIndependentAccountRefundCancelRequestDto { RefundOrderId = apply.RefundOrderId }
        })).Result);
        Assert.Equal(AfterSaleStatus.RefundClose, (await _fixture.ListAsync<AfterSalesOrders>(x => x.Id == afterSale.Id)).Single().AfterSaleStatus);
        Assert.Equal(OrderPaySplitRefundApplyStatus.Canceled, (await _fixture.ListAsync<OrderPaySplitRefundApply>(x => x.Id == apply.Id)).Single().Status);
    }

    [Fact]
    public async Task The_shop_lists_a_new_case_to_audit_and_shows_it()
    {
        var (seed, afterSale) = await OpenAsync(OrderStatus.PendingDelivery, AfterSaleType.RefundOnly);
        using var _ = Admin();
        var httpContext = new DefaultHttpContext();
        // The admin listing runs with the site code in the request header of the shared accessor.
        httpContext.Request.Headers["SiteCode"] = seed.Site;
        _fixture.Get<IHttpContextAccessor>().HttpContext = httpContext;

        var page = await _admin.GetAfterSalesOrderPageAsync(new AdminDto.AfterSalesOrderPageRequestDto
        {
            SiteCode = seed.Site, ChannelCode = seed.Channel, AdminAfterSaleOrderStatus = AdminAfterSaleOrderStatus.WaitAudited, PageIndex = 1, PageSize = 10
        });
        var listed = Assert.Single(page.Items);
        // The listed case carries the total order number and the goods name of its line.
        Assert.Equal((afterSale.Id, seed.TotalOrder.TotalNo, "苹果"), (listed.Id, listed.TotalNo, listed.AfterSalesOrderGood.GoodsName));

        // The admin detail shows the case number, the waiting state, the full 20 and the single
        // record.
        var detail = await _admin.GetAfterSalesOrdersAsync(afterSale.Id);
        Assert.Equal((afterSale.No, AfterSaleStatus.WaitAudited, 20M), (detail.No, detail.AfterSaleStatus, detail.RefundMoney));
        Assert.Single(detail.AfterSalesOrderRecords);
    }

    [Fact]
    public async Task A_failed_mall_purchase_opens_a_system_refund_case_for_each_item_of_its_order()
    {
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.PendingDelivery, DateTime.MinValue);
        using var _ = Admin();

        // Called as the shop for the seeded order, it answers "ok" and opens a refund case for the
        // order's only line. The case waits for audit, is created in the buyer's name, has the
        // administrators as operator and points at the seeded line.
        Assert.Equal("ok", await _admin.ShopDistributionOrderAfterSalesAsync(seed.Order.Id));
        var afterSale = await CaseAsync(seed);
        Assert.Equal((AfterSaleType.Refund, AfterSaleStatus.WaitAudited, OperatorType.Administrators, seed.UserId, seed.Goods.Id),
            (afterSale.AfterSaleType, afterSale.AfterSaleStatus, afterSale.OperatorType, afterSale.CreatorId.Value, afterSale.ShopOrderGoodsId));
        // An order id that matches no order does not get "ok".
        Assert.Equal("", await _admin.ShopDistributionOrderAfterSalesAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task The_mall_closing_a_trade_opens_the_system_refund_case_of_its_order()
    {
        // The order and the mall purchase are made in the tenant that the configuration names for
        // the mall. The tenant change ends before the callback arrives.
        var tenantId = Guid.Parse(_fixture.Get<IConfiguration>()["LinkedMallConfig:TenantId"]);
        OrderSeed seed;
        string tradeId;
        using (_fixture.Get<ICurrentTenant>().Change(tenantId))
        {
            seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.PendingDelivery, DateTime.MinValue);
            tradeId = await BuyAtMallAsync(seed);
        }

        // Reports the purchase as closed. The signature is computed before it is assigned, and
        // Sign leaves the signature fields out either way.
        var callback = new SyncDistributionStatusRequestDto { requestId = "r-" + tradeId, distributionTradeId = tradeId, distributionTradeStatus = "NORMAL_CLOSE", signatureMethod = "RSA2" };
        callback.signature = Sign(callback);
        // The platform calls in signed, without a sign-in.
        Assert.Equal("SUCCESS", (await _fixture.Get<IShopLinkedMallAdminAppService>().SyncDistributionStatusAsync(callback)).code);

        // The closing opens one system refund case for the order, waiting for audit and created in
        // the buyer's name.
        var afterSale = await CaseAsync(seed);
        Assert.Equal((AfterSaleType.Refund, AfterSaleStatus.WaitAudited, seed.UserId), (afterSale.AfterSaleType, afterSale.AfterSaleStatus, afterSale.CreatorId.Value));
    }

    [Fact]
    public async Task The_mall_lines_of_a_failed_purchase_are_refunded_by_the_system_at_once()
    {
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.PendingDelivery, DateTime.MinValue);
        // Gives the seeded line's SKU the mall SKU id, so the line has a mall counterpart.
        await _fixture.InsertAsync(new GoodsSKU(seed.Goods.SKUId) { GoodsId = seed.Goods.GoodsId, LMSkuId = 600011 });
        // Stores the configured refund client id as an application code before the system refund
        // runs.
        await _fixture.InsertAsync(new Applications(Guid.NewGuid()) { Code = _fixture.Get<IConfiguration>()["WechatRefund:ClientId"] });
        var common = _fixture.Get<IShopCommonAppService>();

        // Given the total order and its "BF-" trade number, the system opens and finishes the case
        // at once. The case is completed, refunded and operated by the system.
        Assert.Equal("ok", await common.ShopDistributionOrderAfterSalesAsync(seed.TotalOrder.Id, "BF-" + seed.TotalOrder.TotalNo));
        var afterSale = await CaseAsync(seed);
        Assert.Equal((AfterSaleType.Refund, AfterSaleStatus.Completed, RefundStatus.Refunded, OperatorType.System, seed.UserId),
            (afterSale.AfterSaleType, afterSale.AfterSaleStatus, afterSale.RefundStatus, afterSale.OperatorType, afterSale.CreatorId.Value));
        // The order line itself is marked completed as well.
        Assert.Equal(AfterSaleStatus.Completed, (await _fixture.ListAsync<OrderGoods>(x => x.Id == seed.Goods.Id)).Single().AfterSaleStatus);
        // A total order id that matches nothing throws instead of returning an answer.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => common.ShopDistributionOrderAfterSalesAsync(Guid.NewGuid(), "BF-0"));
    }

    [Fact]
    public async Task A_mall_item_is_shown_with_its_kind_and_price_range()
    {
        var mall = _fixture.Get<IShopLinkedMallAdminAppService>();
        using var _ = Admin();

        // The detail is read through a JObject so its channelDetail and scope fields can be
        // checked by name. Scope shows the lowest and highest price joined with a tilde.
        var item = JObject.FromObject(await mall.GetMallGoodsDetailAsync("60001"));
        Assert.Equal(("实物商品", "19.99~29.99"), ((string)item["channelDetail"], (string)item["scope"]));
        // An item id the mall does not know yields null.
        Assert.Null(await mall.GetMallGoodsDetailAsync("69999"));
    }

    [Fact]
    public async Task A_confirmed_trade_is_on_the_bill_of_its_month()
    {
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.PendingDelivery, DateTime.MinValue);
        var tradeId = await BuyAtMallAsync(seed);
        using var _ = Admin();
        // The trade is confirmed before the current month's bill is queried.
        Assert.Equal("ok", await _fixture.Get<IShopLinkedMallAppService>().ConfirmDisburse4DistributionAsync(tradeId));
        var mall = _fixture.Get<IShopLinkedMallAdminAppService>();

        // The period is the current year and month as yyyyMM; one of the bill's text lines must
        // contain the trade id.
        var bill = await mall.QueryDistributionBillDetailAsync(new DistributionBillDetailRequestDto { BillPeriod = DateTime.Now.ToString("yyyyMM"), PageIndex = 1, PageSize = 100 });
        Assert.Contains(bill.Items, line => line.Contains(tradeId));
        // A period with no trades gives an empty bill.
        Assert.Empty((await mall.QueryDistributionBillDetailAsync(new DistributionBillDetailRequestDto { BillPeriod = "200001", PageIndex = 1, PageSize = 100 })).Items);
    }

    [Fact]
    public async Task The_mall_s_signed_sub_orders_and_signed_for_parcel_deliver_the_shop_order_and_a_tampered_copy_changes_nothing()
    {
        var tenantId = Guid.Parse(_fixture.Get<IConfiguration>()["LinkedMallConfig:TenantId"]);
        OrderSeed seed;
        string tradeId;
        using (_fixture.Get<ICurrentTenant>().Change(tenantId))
        {
            seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.PendingDelivery, DateTime.MinValue);
            // The SKU gets mall SKU id 600011, the skuId the callback's sub order carries, so the
            // sub order can be tied to the seed's line.
            await _fixture.InsertAsync(new GoodsSKU(seed.Goods.SKUId) { GoodsId = seed.Goods.GoodsId, LMSkuId = 600011 });
            tradeId = await BuyAtMallAsync(seed);
        }

        // Random main order, sub order and waybill numbers: a two-letter prefix plus ten hex
        // digits, 12 characters each. They keep this run's rows apart from those of other tests.
        var (main, sub, mailNo) = ("M1" + Guid.NewGuid().ToString("N")[..10], "S1" + Guid.NewGuid().ToString("N")[..10], "SF" + Guid.NewGuid().ToString("N")[..10]);
        var mall = _fixture.Get<IShopLinkedMallAdminAppService>();
        using var _ = Admin();

        // The sub order list is a JSON string. The $$ raw string makes single braces literal JSON
        // and {{main}} and {{sub}} the holes.
        var created = new SyncDistributionStatusRequestDto
        {
            requestId = "r-c-" + tradeId, distributionTradeId = tradeId, distributionTradeStatus = "CREATED", signatureMethod = "RSA2",
            subDistributionOrderInfoList = $$"""[{"mainDistributionOrderId":"{{main}}","logisticsStatus":"1","orderAmount":1999,"orderStatus":"1","subOrderList":[{"subDistributionOrderId":"{{sub}}","itemId":"60001","number":1,"skuId":"600011","orderStatus":"1","logisticsStatus":"1"}]}]"""
        };
        created.signature = Sign(created);
        // The created status stores one main order and one sub order. The main order waits for the
        // seller to ship, is not shipped, has amount 1999 and links to the shop order. The sub
        // order links to the seed's line.
        Assert.Equal("SUCCESS", (await mall.SyncDistributionStatusAsync(created)).code);
        var mainOrder = Assert.Single(await _fixture.ListAsync<LinkedMallMainOrder>(x => x.DistributionTradeId == tradeId));
        Assert.Equal((main, LinkedMallOrderStatus.WAIT_SELLER_SEND, LogisticsStatus.NOT_SHIPPED, (long?)1999, seed.Order.Id),
            (mainOrder.MainDistributionOrderId, mainOrder.OrderStatus, mainOrder.LogisticsStatus, mainOrder.OrderAmount, mainOrder.OrderId));
        var subOrder = Assert.Single(await _fixture.ListAsync<LinkedMallSubOrder>(x => x.DistributionTradeId == tradeId));
        Assert.Equal((sub, main, "600011", LogisticsStatus.NOT_SHIPPED, seed.Goods.Id), (subOrder.SubDistributionOrderId, subOrder.MainDistributionOrderId, subOrder.SkuId, subOrder.LogisticsStatus, subOrder.ShopOrderGoodsId));

        var parcel = new SyncDistributionLogisticsInfoRequestDto
        {
            requestId = "r-l-" + tradeId, mainDistributionOrderId = main, subDistributionOrderId = sub, logisticsStatus = "SIGNED",
            mailNo = mailNo, logisticsCompanyName = "顺丰速运", companyCode = "SF", signatureMethod = "RSA2"
        };
        parcel.signature = Sign(parcel);
        // A signed-for parcel marks the sub order signed and the shop order delivered. It also
        // stores the waybill number, company name and company code as the order's logistics.
        Assert.Equal("SUCCESS", (await mall.SyncDistributionLogisticsInfoAsync(parcel)).code);
        Assert.Equal(LogisticsStatus.SIGNED, Assert.Single(await _fixture.ListAsync<LinkedMallSubOrder>(x => x.Id == subOrder.Id)).LogisticsStatus);
        var order = Assert.Single(await _fixture.ListAsync<Orders>(x => x.Id == seed.Order.Id));
        Assert.Equal((OrderStatus.Delivered, DeliveryStatus.DELIVERED), (order.Status, order.DeliveryStatus));
        var logistics = Assert.Single(await _fixture.ListAsync<OrderLogistics>(x => x.OrderId == seed.Order.Id));
        Assert.Equal((mailNo, "顺丰速运", "SF"), (logistics.LogisticsNo, logistics.LogisticsName, logistics.LogisticsCode));

        // The JSON round-trip copy keeps the old signature, so changing mailNo leaves a signature
        // that no longer matches the fields.
        var forged = Newtonsoft.Json.JsonConvert.DeserializeObject<SyncDistributionLogisticsInfoRequestDto>(Newtonsoft.Json.JsonConvert.SerializeObject(parcel));
        forged.mailNo = "SF-forged";
        // The forged notice still gets SUCCESS, but the stored waybill number stays the original.
        Assert.Equal("SUCCESS", (await mall.SyncDistributionLogisticsInfoAsync(forged)).code);
        Assert.Equal(mailNo, Assert.Single(await _fixture.ListAsync<OrderLogistics>(x => x.OrderId == seed.Order.Id)).LogisticsNo);
    }
}
