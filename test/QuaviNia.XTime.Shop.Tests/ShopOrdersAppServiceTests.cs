/*
 * Exercises the buyer-facing order service through OrderFlow. OrderFlow makes each test's goods
 * and buyer, places orders with an order sign and pays them with a BaoFu notice. Tests place
 * orders, then read the stored total orders, orders, goods lines, stock, coupons and payment
 * records through the fixture to check prices, limits, cancellation and payment. A refusal shows
 * either as an exception (BusinessException, UserFriendlyException, StatusErrorException,
 * DataNotExistsErrorException) or as a response whose TotalOrderId is Guid.Empty. Calls that act
 * as the buyer run inside SignIn with the buyer's id.
 */
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Service;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Shop.User;
using Volo.Abp;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The buyer's orders, placed through the order sign as the host places them. Each test has goods of its own
/// (SKU 1kg at 10, stock 5, at most 3 a buyer) and a buyer with an address.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopOrdersAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopOrdersAppService _service;
    private readonly OrderFlow _flow;

    public ShopOrdersAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopOrdersAppService>();
        // xUnit builds a new instance of the class per test, so each test gets its own OrderFlow
        // over the shared fixture.
        _flow = new OrderFlow(fixture);
    }

    /// <summary>
    /// mallGoods is passed on to OrderFlow for the test whose goods are bought through the linked
    /// mall.
    /// </summary>
    private Task<Buyer> BuyerAsync(bool mallGoods = false) => _flow.BuyerAsync(mallGoods);

    private static CreateShopOrderRequestDto Order(Buyer buyer, int count, Guid? userCouponId = null) => OrderFlow.Order(buyer, count, userCouponId);

    /// <summary>
    /// A null sign leaves signing to OrderFlow. The first test passes one of its own to check the
    /// sign rules.
    /// </summary>
    private Task<CreateShopOrderResponseDto> PlaceAsync(Buyer buyer, CreateShopOrderRequestDto input, string sign = null) => _flow.PlaceAsync(buyer, input, sign);

    private Task PayAsync(Buyer buyer, Guid totalOrderId) => _flow.PayAsync(buyer, totalOrderId);

    /// <summary>A promotion of the buyer's site made and shown by the admin's jobs, running now, for coupons too; its id.</summary>
    private async Task<Guid> PromotionAsync(Buyer buyer, ShopMarketingType type, ShopMarketingActivityGoodsDto goods) =>
        (await buyer.Seed.PromotionAsync(type, ShopMarketingGoodsJoinType.part, null, null, true, goods)).Id;

    [Fact]
    public async Task An_order_is_placed_once_with_the_sign_and_takes_the_stock()
    {
        var buyer = await BuyerAsync();
        string sign;
        using (_fixture.SignIn(buyer.UserId))
        {
            // The sign is made for the buyer's one SKU while signed in as the buyer.
            sign = await _service.OrderSignGenerateFunctionAsync(new ShopOrderSignGenerateRequestDto { SkuIds = new() { buyer.SkuId } });
            Assert.Matches("^[0-9a-f]{32}$", sign);
            // The same SKU list gives the same sign again, and that sign still places the order
            // below.
            Assert.Equal(sign, await _service.OrderSignGenerateFunctionAsync(new ShopOrderSignGenerateRequestDto { SkuIds = new() { buyer.SkuId } }));
        }

        // A sign that does not match throws BusinessException.
        await Assert.ThrowsAsync<BusinessException>(() => PlaceAsync(buyer, Order(buyer, 2), "0123"));
        var placed = await PlaceAsync(buyer, Order(buyer, 2), sign);
        // 2 of the 1kg SKU at 10 make 20.
        Assert.Equal(20M, placed.TotalPayMoney);
        // The sign already used is refused on a second placement.
        await Assert.ThrowsAsync<BusinessException>(() => PlaceAsync(buyer, Order(buyer, 1), sign));

        var order = (await _fixture.ListAsync<Orders>(x => x.TotalOrderId == placed.TotalOrderId)).Single();
        var line = (await _fixture.ListAsync<OrderGoods>(x => x.OrderId == order.Id)).Single();
        // A fresh order waits for payment and carries the seed's supplier on both order and line.
        Assert.Equal((OrderStatus.WaitForPayment, buyer.Seed.SupplierId, 2, 20M), (order.Status, order.SupplierId, line.Count, line.ActualPrice));
        // AdjustBeforeMoney keeps the 20 on both order and line.
        Assert.Equal((20M, buyer.Seed.SupplierId, 20M), (order.AdjustBeforeMoney, line.SupplierId, line.AdjustBeforeMoney));
        Assert.Equal("建国路1号", (await _fixture.ListAsync<OrderAddresses>(x => x.OrderId == order.Id)).Single().Address);
        // Stock 5 less the 2 ordered leaves 3, taken at placement before any payment.
        Assert.Equal(3, (await _fixture.ListAsync<Goods.GoodsSKU>(x => x.Id == buyer.SkuId)).Single().Stock);
    }

    [Fact]
    public async Task A_running_promotion_prices_its_lines_and_a_coupon_comes_off_the_rest()
    {
        var buyer = await BuyerAsync();
        // Discount 8 on a price of 10. The numbers asserted below fit 8 a unit.
        var promotion = await PromotionAsync(buyer, ShopMarketingType.Discount, new ShopMarketingActivityGoodsDto
        {
            GoodsId = buyer.GoodsId, SkuId = buyer.SkuId, GoodType = ShopMarketingGoodType.Normal, DiscountType = ShopMarketingDiscountType.Discount, Discount = 8M, Stock = 10
        });
        // CouponsParam 3 is what comes off; CouponsCondition 10 is below the 16 left after the
        // promotion.
        var coupon = new UserCoupons
        {
            SiteCode = buyer.Seed.Site, UserId = buyer.UserId, CouponsId = Guid.NewGuid(), Name = "满10减3", CouponsParam = 3M, CouponsCondition = 10M,
            ValidityStartTime = DateTime.Now.AddDays(-1), ValidityEndTime = DateTime.Now.AddDays(1), ShopGoodsCouponsType = ShopGoodsCouponsType.All
        };
        await _fixture.InsertAsync(coupon);

        var placed = await PlaceAsync(buyer, Order(buyer, 2, coupon.Id));

        // 2 units at 8 make 16 after the promotion, and less the coupon's 3 that gives 13.
        Assert.Equal(13M, placed.TotalPayMoney);
        var line = (await _fixture.ListAsync<OrderGoods>(x => x.SKUId == buyer.SkuId)).Single();
        // PromotionMoney 4 is the list 20 less the 16, and the line records which promotion priced
        // it.
        Assert.Equal((13M, 3M, 4M, (Guid?)promotion), (line.ActualPrice, line.CouponPrice, line.PromotionMoney, line.MarketingId));
        var order = (await _fixture.ListAsync<Orders>(x => x.TotalOrderId == placed.TotalOrderId)).Single();
        // TotalMoney is the 16 after the promotion but before the coupon. OrderGoodsSkuCount
        // counts the 2 units.
        Assert.Equal((16M, 3M, 2, 13M), (order.TotalMoney, order.CouponPrice, order.OrderGoodsSkuCount, order.TotalPayMoney));
        // One activity row ties this total order to the promotion.
        Assert.Single(await _fixture.ListAsync<MarketingActivityOrders>(x => x.TotalOrderId == placed.TotalOrderId && x.MarketingId == promotion));
        // The coupon is spent at placement, before payment.
        Assert.True((await _fixture.ListAsync<UserCoupons>(x => x.Id == coupon.Id)).Single().IsUsed);
    }

    [Fact]
    public async Task A_seckill_sells_at_its_price_and_no_more_than_its_stock()
    {
        var buyer = await BuyerAsync();
        // Seckill price 7 with a stock of 2, below the buyer limit of 3.
        await PromotionAsync(buyer, ShopMarketingType.SeckillActivity, new ShopMarketingActivityGoodsDto { GoodsId = buyer.GoodsId, SkuId = buyer.SkuId, GoodType = ShopMarketingGoodType.Normal, PresentPrice = 7M, Stock = 2 });

        // 3 units are within the buyer limit but over the seckill stock. There is no exception,
        // only an empty TotalOrderId.
        Assert.Equal(Guid.Empty, (await PlaceAsync(buyer, Order(buyer, 3))).TotalOrderId);
        // 2 units at the seckill price of 7 make 14.
        Assert.Equal(14M, (await PlaceAsync(buyer, Order(buyer, 2))).TotalPayMoney);
    }

    [Fact]
    public async Task Paid_orders_count_toward_the_purchase_limit()
    {
        var buyer = await BuyerAsync();
        var first = await PlaceAsync(buyer, Order(buyer, 2));
        // The first order, of 2, is paid before the next is placed.
        await PayAsync(buyer, first.TotalOrderId);

        // 2 more would make 4 against the limit of 3.
        var refused = await PlaceAsync(buyer, Order(buyer, 2));

        Assert.Equal(Guid.Empty, refused.TotalOrderId);
        // The refusal names the goods and the 1 unit still allowed: 3 less the 2 paid.
        Assert.Equal((buyer.GoodsId, 1), (refused.ShopOrderGoodsLimit.Single().GoodsId, refused.ShopOrderGoodsLimit.Single().Count));
        // That 1 unit is then accepted at 10.
        Assert.Equal(10M, (await PlaceAsync(buyer, Order(buyer, 1))).TotalPayMoney);
    }

    [Fact]
    public async Task A_goods_cap_counts_every_sku_line_and_holds_a_first_order_too()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        // One goods with two SKUs, 1kg and 2kg.
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 5)));
        var stored = (await _fixture.ListAsync<Goods.Goods>(x => x.Id == goods.GoodsId)).Single();
        // ValidVolume 2 is set on the goods row, and the test name calls it a cap over all its
        // SKUs.
        stored.ValidVolume = 2;
        await _fixture.UpdateAsync(stored);
        var (sku1, sku2) = (goods.SkuInfoDtos.Single(x => x.SkuName == "1kg").SkuId, goods.SkuInfoDtos.Single(x => x.SkuName == "2kg").SkuId);
        // The buyer is built for sku1, so Order(buyer, 1) orders one of the 1kg SKU.
        var buyer = await _flow.BuyerOfAsync(new Buyer(seed, goods.GoodsId, sku1, default, default));
        var bothSkus = Order(buyer, 1);
        // A second SKU line of 2 brings the goods to 3 units in one order, over the cap of 2.
        bothSkus.ShopOrder.ShopOrderGoodsSkuDto.Add(new ShopOrderGoodsSkuDto { SkuId = sku2, SkuGoodsCount = 2 });

        // Going over the cap throws UserFriendlyException even with no earlier order.
        await Assert.ThrowsAsync<UserFriendlyException>(() => PlaceAsync(buyer, bothSkus));
        // 1 unit alone is within the cap and is placed at 10.
        Assert.Equal(10M, (await PlaceAsync(buyer, Order(buyer, 1))).TotalPayMoney);
    }

    [Fact]
    public async Task My_total_order_is_shown_in_full_in_summary_and_in_my_list()
    {
        var buyer = await BuyerAsync();
        var placed = await PlaceAsync(buyer, Order(buyer, 2));

        using (_fixture.SignIn(buyer.UserId))
        {
            // The detail by id carries the total, its orders' lines with SKU names, and the
            // address.
            var detail = await _service.GetTotalOrderFunctionAsync(placed.TotalOrderId);
            Assert.Equal(20M, detail.ShopTotalOrderInfo.TotalPayMoney);
            Assert.Equal("1kg", detail.ShopOrderInfo.Single().ShopOrderGoods.Single().SKUName);
            Assert.Equal("张三", detail.ShopOrderAddress.UserName);
            // The summary overload takes site and id in a request DTO.
            var summary = await _service.GetTotalOrderFunctionAsync(new GetTotalOrderRequestDto { SiteCode = buyer.Seed.Site, TotalOrderId = placed.TotalOrderId });
            Assert.Equal((placed.TotalNo, OrderStatus.WaitForPayment), (summary.TotalNo, summary.Status));
            var status = await _service.GetTotalOrderPaymentStatusFunctionAsync(new GetTotalOrderPaymentStatusRequestDto { SiteCode = buyer.Seed.Site, TotalOrderId = placed.TotalOrderId });
            Assert.Equal(PaymentStatus.Waitpayment, status.PaymentStatus);
            // Creating the pay for the unpaid total returns its 20.
            Assert.Equal(20M, (await _service.CreateTotalOrderPayFunctionAsync(new CreateOrderListPayRequestDto { SiteCode = buyer.Seed.Site, ChannelCode = buyer.Seed.Channel, TotalOrderId = placed.TotalOrderId })).TotalPayMoney);
            // The page, filtered by site and channel for the signed-in buyer, holds just this
            // total.
            var page = await _service.GetShopOrderPageListAsync(new TotalOrdersPageRequestDto { SiteCode = buyer.Seed.Site, ChannelCode = buyer.Seed.Channel, PageIndex = 1, PageSize = 10 });
            Assert.Equal(placed.TotalOrderId, page.Items.Single().Id);
        }

        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // Another user asking by id gets DataNotExistsErrorException.
            await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _service.GetTotalOrderFunctionAsync(placed.TotalOrderId));
            // The summary overload does not throw for another user. It returns a DTO with no
            // TotalNo.
            Assert.Null((await _service.GetTotalOrderFunctionAsync(new GetTotalOrderRequestDto { SiteCode = buyer.Seed.Site, TotalOrderId = placed.TotalOrderId })).TotalNo);
        }
    }

    [Fact]
    public async Task My_order_gets_a_new_address_and_only_an_unpaid_or_finished_one_is_deleted()
    {
        var buyer = await BuyerAsync();
        // Two orders of 1 unit each, and only the second is paid.
        var unpaid = await PlaceAsync(buyer, Order(buyer, 1));
        var paid = await PlaceAsync(buyer, Order(buyer, 1));
        await PayAsync(buyer, paid.TotalOrderId);

        using var _ = _fixture.SignIn(buyer.UserId);
        // Besides name, mobile and address, the buyer's address DTO carries province, city and
        // county names.
        await _service.UpdateTotalOrderAddressFunctionAsync(unpaid.TotalOrderId, new UpdateOrderAddressAppRequestDto { UserName = "李四", Mobile = "13900000000", ProvinceName = "上海", CityName = "上海市", CountyName = "浦东新区", Address = "世纪大道1号" });
        var orderId = (await _fixture.ListAsync<Orders>(x => x.TotalOrderId == unpaid.TotalOrderId)).Single().Id;
        // The change lands on the address row of the total's one order.
        Assert.Equal(("李四", "世纪大道1号"), (await _fixture.ListAsync<OrderAddresses>(x => x.OrderId == orderId)).Select(x => (x.UserName, x.Address)).Single());

        // Deleting the paid total throws StatusErrorException.
        await Assert.ThrowsAsync<StatusErrorException>(() => _service.DeleteTotalOrdersFunctionAsync(paid.TotalOrderId));
        await _service.DeleteTotalOrdersFunctionAsync(unpaid.TotalOrderId);
        // Deleting the unpaid total removes both the total order and its orders.
        Assert.Empty(await _fixture.ListAsync<TotalOrders>(x => x.Id == unpaid.TotalOrderId));
        Assert.Empty(await _fixture.ListAsync<Orders>(x => x.TotalOrderId == unpaid.TotalOrderId));
    }

    [Fact]
    public async Task Cancelling_returns_the_coupon_and_the_stock_and_receipt_is_confirmed_once_shipped()
    {
        var buyer = await BuyerAsync();
        // A coupon taking off 2, with no CouponsCondition set.
        var coupon = new UserCoupons
        {
            SiteCode = buyer.Seed.Site, UserId = buyer.UserId, CouponsId = Guid.NewGuid(), Name = "减2", CouponsParam = 2M,
            ValidityStartTime = DateTime.Now.AddDays(-1), ValidityEndTime = DateTime.Now.AddDays(1), ShopGoodsCouponsType = ShopGoodsCouponsType.All
        };
        await _fixture.InsertAsync(coupon);
        // The order to be cancelled takes 2 units and the coupon. The other takes 1 unit and is
        // paid.
        var cancelled = await PlaceAsync(buyer, Order(buyer, 2, coupon.Id));
        var received = await PlaceAsync(buyer, Order(buyer, 1));
        await PayAsync(buyer, received.TotalOrderId);

        using var _ = _fixture.SignIn(buyer.UserId);
        Assert.True((await _service.UpdateTotalOrderStatusFunctionAsync(cancelled.TotalOrderId, new UpdateShopOrderStatusRequestDto { OrderStatus = OrderStatus.Cancelled })).Result);
        // Cancelling frees the coupon again.
        Assert.False((await _fixture.ListAsync<UserCoupons>(x => x.Id == coupon.Id)).Single().IsUsed);
        // Stock 5 less the 2 and the 1 ordered is 2, and the cancelled 2 come back to give 4.
        Assert.Equal(4, (await _fixture.ListAsync<Goods.GoodsSKU>(x => x.Id == buyer.SkuId)).Single().Stock);
        // The paid total cannot be cancelled this way.
        Assert.False((await _service.UpdateTotalOrderStatusFunctionAsync(received.TotalOrderId, new UpdateShopOrderStatusRequestDto { OrderStatus = OrderStatus.Cancelled })).Result);

        // Nor can the buyer complete the total order directly.
        Assert.False((await _service.UpdateTotalOrderStatusFunctionAsync(received.TotalOrderId, new UpdateShopOrderStatusRequestDto { OrderStatus = OrderStatus.Completed })).Result);
        var order = (await _fixture.ListAsync<Orders>(x => x.TotalOrderId == received.TotalOrderId)).Single();
        // Receipt is confirmed on the order itself, with Received.
        Assert.True((await _service.UpdateOrderStatusFunctionAsync(order.Id, new UpdateShopOrderStatusRequestDto { OrderStatus = OrderStatus.Received })).Result);
        var total = (await _fixture.ListAsync<TotalOrders>(x => x.Id == received.TotalOrderId)).Single();
        // Confirming receipt completes the total order.
        Assert.Equal(OrderStatus.Completed, total.Status);
        // FinishTime is set; DateTime.MinValue would mean it was left unset.
        Assert.NotEqual(DateTime.MinValue, total.FinishTime);
        // The goods line is marked Completed as well.
        Assert.Equal(OrderStatus.Completed, (await _fixture.ListAsync<OrderGoods>(x => x.OrderId == order.Id)).Single().OrderStatus);
    }

    [Fact]
    public async Task A_BaoFu_payment_notice_marks_the_order_paid_once()
    {
        var buyer = await BuyerAsync();
        var placed = await PlaceAsync(buyer, Order(buyer, 2));

        await PayAsync(buyer, placed.TotalOrderId);

        var total = (await _fixture.ListAsync<TotalOrders>(x => x.Id == placed.TotalOrderId)).Single();
        // After payment the total is Paid and awaits delivery.
        Assert.Equal((PaymentStatus.Paid, OrderStatus.PendingDelivery), (total.PaymentStatus, total.Status));
        // The payment amount is 2000 for the total of 20, a hundred times the price.
        Assert.Equal(2000, (await _fixture.ListAsync<OrderPayments>(x => x.TotalOrderId == placed.TotalOrderId)).Single().Amount);
        // The pay behaviour record, found by the total number, holds the out trade number a notice
        // refers to.
        var record = (await _fixture.ListAsync<OrderUserPayBehaviorRecord>(x => x.BusinessNo == placed.TotalNo)).Single();
        Assert.Equal(PaymentStatus.Paid, record.Status);
        // A second SUCCESS notice for the same out trade number, with another TradeNo.
        var again = await _service.OrderPayCallbackBaoFuFunctionAsync(new ShopOrderPayBfCallBackRequestDto { OutTradeNo = record.OutTradeNumber, TxnState = "SUCCESS", TradeNo = "BF-2", SuccAmt = "2000" });
        // The repeat is not applied again, and the response carries an empty TotalOrderId.
        Assert.Equal(Guid.Empty, again.TotalOrderId);
        using var _ = _fixture.SignIn(buyer.UserId);
        // Asking to pay the already paid total, here with the client id no-such-client, returns no
        // Data.
        Assert.Null((await _service.ShopOrderPayFunctionAsync(new ShopOrderPayRequestDto
        {
            TotalOrderRequestDto = new TotalOrderRequestDto { SiteCode = buyer.Seed.Site, TotalOrderId = placed.TotalOrderId, ClientId = "no-such-client" },
            PayMethod = PayMethod.BaoFuWeChat, UnifiedOrderCreateRequestDto = new UnifiedOrderCreateRequestDto()
        })).Data);
    }

    [Fact]
    public async Task The_BaoFu_notice_of_a_paid_mall_goods_order_makes_the_mall_purchase_once()
    {
        var buyer = await BuyerAsync(mallGoods: true);
        var placed = await PlaceAsync(buyer, Order(buyer, 2));

        await PayAsync(buyer, placed.TotalOrderId);

        // Payment made one procure row, and its DistributionTradeId is filled.
        var procure = Assert.Single(await _fixture.ListAsync<LinkedMall.LinkedMallProcureGoods>(x => x.TotalOrderId == placed.TotalOrderId));
        Assert.False(string.IsNullOrEmpty(procure.DistributionTradeId));
        // Payment also made one distribution order for the total.
        Assert.Single(await _fixture.ListAsync<LinkedMall.LinkedMallDistributionOrders>(x => x.TotalOrderId == placed.TotalOrderId));
        var record = (await _fixture.ListAsync<OrderUserPayBehaviorRecord>(x => x.BusinessNo == placed.TotalNo)).Single();
        await _service.OrderPayCallbackBaoFuFunctionAsync(new ShopOrderPayBfCallBackRequestDto { OutTradeNo = record.OutTradeNumber, TxnState = "SUCCESS", TradeNo = "BF-2", SuccAmt = "2000" });
        // After the repeated notice there is still one procure row, so the mall purchase is made
        // once.
        Assert.Single(await _fixture.ListAsync<LinkedMall.LinkedMallProcureGoods>(x => x.TotalOrderId == placed.TotalOrderId));
    }

    [Fact]
    public async Task A_points_mall_order_with_the_buyers_points_record_is_paid_and_takes_the_activity_goods()
    {
        var buyer = await BuyerAsync();
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // A points mall activity for the buyer's SKU, started an hour ago, created while
            // another admin is signed in.
            Assert.True((await _fixture.Get<IShopPointsMallActivityAdminAppService>().CreateShopPointsMallActivityAsync(ShopPointsMallAppServiceTests.Activity(buyer.Seed.Site, "春", DateTime.Now.AddHours(-1), buyer.SkuId, 100))).Result);
        }

        // What the user platform makes on an exchange: the total order and its order awaiting payment, the activity order.
        var goods = (await _fixture.ListAsync<PointsMallActivityGoods>(x => x.SkuId == buyer.SkuId)).Single();
        // Deriving TotalNo from the buyer's id keeps it distinct per buyer. CloseTime is half an
        // hour ahead.
        var total = new TotalOrders { TotalNo = "T" + buyer.UserId.ToString("N"), SiteCode = buyer.Seed.Site, ChannelCode = buyer.Seed.Channel, CreatorId = buyer.UserId, Status = OrderStatus.WaitForPayment, TotalAmount = 5M, TotalPayMoney = 5M, CloseTime = DateTime.Now.AddMinutes(30) };
        await _fixture.InsertAsync(total);
        // The order number is the total's number plus "-1", with source PointMall, waiting for
        // payment at 5.
        var order = new Orders(Guid.NewGuid()) { No = total.TotalNo + "-1", TotalOrderId = total.Id, SiteCode = buyer.Seed.Site, OrderSource = OrderSource.PointMall, CreatorId = buyer.UserId, Status = OrderStatus.WaitForPayment, TotalPayMoney = 5M };
        await _fixture.InsertAsync(order);
        // Links the order to the activity and to its activity goods row.
        await _fixture.InsertAsync(new PointsMallActivityOrder { OrderId = order.Id, ActivityId = goods.ActivityId, ActivityGoodsId = goods.Id });
        // The request names the existing total by id and number and carries no goods lines.
        var input = new CreateShopOrderRequestDto { SiteCode = buyer.Seed.Site, ChannelCode = buyer.Seed.Channel, OrderSource = OrderSource.PointMall, PointMallOrder = new(), TotalOrderId = total.Id, TotalNo = total.TotalNo };
        // A points record for this total's number, but charged to another user.
        var record = new IntegralDetailsRecord { RecordCode = "R1", ChargeObject = Guid.NewGuid(), SiteCode = buyer.Seed.Site, IntegralDetailsSource = IntegralDetailsSource.PointsExchangeGoods, OrderNo = total.TotalNo };
        StandInExtensionIntegralDetailsService.Give(record);
        // With only that record, placement is refused with an empty TotalOrderId.
        Assert.Equal(Guid.Empty, (await PlaceAsync(buyer, input)).TotalOrderId);

        // A record charged to the buyer, the same as the first in site, source and order number.
        StandInExtensionIntegralDetailsService.Give(new IntegralDetailsRecord { RecordCode = "R2", ChargeObject = buyer.UserId, SiteCode = record.SiteCode, IntegralDetailsSource = record.IntegralDetailsSource, OrderNo = record.OrderNo });
        var placed = await PlaceAsync(buyer, input);
        // Placement now returns the existing total order with its 5 rather than making a new one.
        Assert.Equal((total.Id, total.TotalNo, 5M), (placed.TotalOrderId, placed.TotalNo, placed.TotalPayMoney));
        await PayAsync(buyer, total.Id);
        Assert.Equal(PaymentStatus.Paid, (await _fixture.ListAsync<TotalOrders>(x => x.Id == total.Id)).Single().PaymentStatus);
        // The activity goods' RemainderCount is read only after payment, so the test does not show
        // whether placement or payment took it.
        Assert.Equal(9, (await _fixture.ListAsync<PointsMallActivityGoods>(x => x.Id == goods.Id)).Single().RemainderCount);
    }
}
