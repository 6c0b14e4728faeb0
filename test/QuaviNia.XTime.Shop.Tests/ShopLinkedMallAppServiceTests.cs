/*
 * Tests the shop's purchasing through the mall: division lookup, the price and address check,
 * placing a purchase, listing and confirming it, refunds and returns with their after-sale
 * records, and verifying a signed callback. BuyAsync seeds a total order with one order, places
 * the purchase, and returns the trade id with the mall's main order.
 * InitApplyRefund4DistributionAsync must run before ApplyRefund4DistributionAsync, because it
 * writes the after-sale record that apply and cancel then update. The service reports success as
 * "ok" and refusal as an empty string instead of throwing.
 */
using System.Security.Cryptography;
using System.Text;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Site.Common;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The shop's side at the mall (the stand-in mall of stubs/AlibabaCloud and its catalogue): item 60001 has SKU
/// 600011 at 1999 cents; 北京/北京市/朝阳区 is a county it delivers to.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopLinkedMallAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopLinkedMallAppService _service;

    public ShopLinkedMallAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopLinkedMallAppService>();
    }

    /// <summary>
    /// Builds a purchase of two units of the one catalogue SKU. The cost price and county are
    /// parameters so a test can make the check fail.
    /// </summary>
    private static CreateDistributionOrderRequestDto Purchase(string totalNo, Guid userId, decimal costPrice, string county = "朝阳区") => new()
    {
        TotalNo = totalNo, UserId = userId, ProvinceName = "北京市", CityName = "北京市", CountyName = county,
        UserName = "张三", Mobile = "13800000000", Address = "建国路1号",
        GoodSkuInfo = new List<GoodSkuInfoDto> { new() { LMItemId = "60001", LMSkuId = 600011, SkuCount = 2, CostPrice = costPrice } }
    };

    /// <summary>A paid total order with one order, bought at the mall; the trade id and the mall's sub-order id.</summary>
    private async Task<(string TradeId, QueryOrderList4DistributionResponseBody.QueryOrderList4DistributionResponseBodyModel.QueryOrderList4DistributionResponseBodyModelOrderList MainOrder)> BuyAsync(Guid userId)
    {
        var totalNo = "T" + Guid.NewGuid().ToString("N")[..12];
        var totalOrder = new TotalOrders { TotalNo = totalNo, SiteCode = "site-lm", ChannelCode = "ch-lm" };
        await _fixture.InsertAsync(totalOrder);
        // The order number, the total number with "-1" appended, is what the procure record must
        // carry.
        await _fixture.InsertAsync(new Orders { TotalOrderId = totalOrder.Id, No = totalNo + "-1" });
        var tradeId = await _service.ApplyCreateDistributionOrderAsync(Purchase(totalNo, userId, 19.99M));
        Assert.False(string.IsNullOrEmpty(tradeId));
        var procure = Assert.Single(await _fixture.ListAsync<LinkedMallProcureGoods>(x => x.DistributionTradeId == tradeId));
        // The procure record links to the total order, takes its number from the order, and takes
        // its site code from the total order.
        Assert.Equal((totalOrder.Id, totalNo + "-1", "site-lm"), (procure.TotalOrderId, procure.No, procure.SiteCode));

        var list = (QueryOrderList4DistributionResponseBody.QueryOrderList4DistributionResponseBodyModel)await _service.QueryOrderList4DistributionAsync(
            new QueryOrderList4DistributionRequestDto { DistributionTradeId = tradeId, PageIndex = 1, PageSize = 10 });
        return (tradeId, Assert.Single(list.OrderList));
    }

    [Fact]
    public async Task Divisions_and_the_render_check_the_address_and_the_price()
    {
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // The child list of division "1" must include a Beijing entry.
        var provinces = (QueryChildDivisionCodeByIdResponseBody)await _service.QueryChildDivisionCodeByIdAsync("1");
        Assert.Contains(provinces.Model.DivisionList, d => d.DivisionName.Contains("北京"));

        // 19.99 matches the catalogue's 1999 cents and returns "ok". 20.00 does not match, and an
        // undeliverable county also fails; both return an empty string.
        Assert.Equal("ok", await _service.RenderDistributionOrderAsync(Purchase("R1", Guid.NewGuid(), 19.99M)));
        Assert.Equal("", await _service.RenderDistributionOrderAsync(Purchase("R1", Guid.NewGuid(), 20.00M)));
        Assert.Equal("", await _service.RenderDistributionOrderAsync(Purchase("R1", Guid.NewGuid(), 19.99M, county: "不存在区")));
    }

    [Fact]
    public async Task A_purchase_order_is_kept_listed_and_confirmed_once()
    {
        var userId = Guid.NewGuid();
        using var _ = _fixture.SignIn(userId);
        var (tradeId, mainOrder) = await BuyAsync(userId);
        // The sub-order's Number matches the purchase's SkuCount of 2.
        Assert.Equal(2, Assert.Single(mainOrder.SubOrderList).Number);

        Assert.Equal("ok", await _service.ConfirmDisburse4DistributionAsync(tradeId));
        // Confirming the same trade a second time returns an empty string.
        Assert.Equal("", await _service.ConfirmDisburse4DistributionAsync(tradeId));
        // With neither a trade id nor any order ids, the list query throws
        // ParameterValueErrorException instead of returning an empty page.
        await Assert.ThrowsAsync<ParameterValueErrorException>(() => _service.QueryOrderList4DistributionAsync(
            new QueryOrderList4DistributionRequestDto { OrderList = new List<string>(), PageIndex = 1, PageSize = 10 }));
    }

    [Fact]
    public async Task A_refund_at_the_mall_is_initialised_applied_and_cancelled()
    {
        var userId = Guid.NewGuid();
        using var _ = _fixture.SignIn(userId);
        var (_, mainOrder) = await BuyAsync(userId);
        var subOrderId = mainOrder.SubOrderList.Single().SubDistributionOrderId;
        var afterSaleOrderId = Guid.NewGuid();
        // Builds a refund-only application for both units at 19.99 each, varying only the reason
        // id.
        ApplyRefund4DistributionRequestDto Apply(long reason) => new()
        {
            MainDistributionOrderId = mainOrder.MainDistributionOrderId, SubDistributionOrderId = subOrderId, AfterSaleType = AfterSaleType.RefundOnly,
            AfterSaleGoodsStatus = AfterSaleGoodsStatus.NotReceived, ReasonTextId = reason, SkuCount = 2, CostPrice = 19.99M, AfterSaleOrderId = afterSaleOrderId
        };

        // Before the init call there is no after-sale record, so apply is refused.
        Assert.Equal("", await _service.ApplyRefund4DistributionAsync(Apply(101)));
        var reasons = await _service.InitApplyRefund4DistributionAsync(new InitApplyRefund4DistributionRequestDto
        {
            SiteCode = "site-lm", MainDistributionOrderId = mainOrder.MainDistributionOrderId, SubDistributionOrderId = subOrderId,
            AfterSaleType = AfterSaleType.RefundOnly, AfterSaleGoodsStatus = AfterSaleGoodsStatus.NotReceived
        });
        // The reasons returned by the init call include 102, marked as needing proof.
        Assert.Contains(reasons, r => r.ReasonTextId == 102 && r.ProofRequired);
        var record = Assert.Single(await _fixture.ListAsync<LinkedMallSubOrderAfterSale>(x => x.SubDistributionOrderId == subOrderId));
        // The init stores a refund claim with a maximum of 2 × 19.99 = 39.98.
        Assert.Equal((BizClaimType.Refund, 39.98M), (record.BizClaimType, record.MaxRefundFee));

        // Apply sets no proof, so reason 102 is refused, and reason 999 is refused as well.
        Assert.Equal("", await _service.ApplyRefund4DistributionAsync(Apply(102)));
        Assert.Equal("", await _service.ApplyRefund4DistributionAsync(Apply(999)));
        Assert.Equal("ok", await _service.ApplyRefund4DistributionAsync(Apply(101)));
        record = Assert.Single(await _fixture.ListAsync<LinkedMallSubOrderAfterSale>(x => x.SubDistributionOrderId == subOrderId));
        // The accepted application leaves the record waiting for the seller, with the full 39.98
        // applied for and the caller's after-sale order id stored.
        Assert.Equal((DisputeStatus.WAITING_SELLER_AGREE, 39.98M, afterSaleOrderId), (record.DisputeStatus, record.ApplyRefundFee, record.AfterSaleOrderId));

        var cancel = new CancelRefund4DistributionRequestDto { MainDistributionOrderId = mainOrder.MainDistributionOrderId, SubDistributionOrderId = subOrderId, DisputeId = record.DisputeId };
        Assert.Equal("ok", await _service.CancelRefund4DistributionAsync(cancel));
        var cancelled = Assert.Single(await _fixture.ListAsync<LinkedMallSubOrderAfterSale>(x => x.SubDistributionOrderId == subOrderId));
        // The cancel updates the same record to BUYER_CANCEL and keeps its dispute id and
        // after-sale order id.
        Assert.Equal((DisputeStatus.BUYER_CANCEL, record.DisputeId, afterSaleOrderId), (cancelled.DisputeStatus, cancelled.DisputeId, cancelled.AfterSaleOrderId));
        // A dispute id that does not match the record's is refused.
        Assert.Equal("", await _service.CancelRefund4DistributionAsync(new CancelRefund4DistributionRequestDto
        {
            MainDistributionOrderId = mainOrder.MainDistributionOrderId, SubDistributionOrderId = subOrderId, DisputeId = record.DisputeId + 1
        }));
    }

    [Fact]
    public async Task A_return_and_refund_claims_a_return_and_sends_the_parcel_back()
    {
        var userId = Guid.NewGuid();
        using var _ = _fixture.SignIn(userId);
        var (_, mainOrder) = await BuyAsync(userId);
        var subOrderId = mainOrder.SubOrderList.Single().SubDistributionOrderId;
        // The courier row lets the parcel below name a logistics company that exists.
        var courier = new LogisticsCompanies { Code = "SF" };
        await _fixture.InsertAsync(courier);

        // The result is not checked, but this init writes the after-sale record that the apply
        // call below needs.
        await _service.InitApplyRefund4DistributionAsync(new InitApplyRefund4DistributionRequestDto
        {
            MainDistributionOrderId = mainOrder.MainDistributionOrderId, SubDistributionOrderId = subOrderId,
            AfterSaleType = AfterSaleType.ReturnAndRefund, AfterSaleGoodsStatus = AfterSaleGoodsStatus.Delivered
        });
        Assert.Equal("ok", await _service.ApplyRefund4DistributionAsync(new ApplyRefund4DistributionRequestDto
        {
            MainDistributionOrderId = mainOrder.MainDistributionOrderId, SubDistributionOrderId = subOrderId, AfterSaleType = AfterSaleType.ReturnAndRefund,
            AfterSaleGoodsStatus = AfterSaleGoodsStatus.Delivered, ReasonTextId = 202, Message = "尺码不合适", SkuCount = 1, CostPrice = 19.99M
        }));
        var record = Assert.Single(await _fixture.ListAsync<LinkedMallSubOrderAfterSale>(x => x.SubDistributionOrderId == subOrderId));
        // Returning delivered goods records a return claim with the goods marked as received.
        Assert.Equal((BizClaimType.Return, SubOrderGoodsStatus.HaveReceive), (record.BizClaimType, record.GoodsStatus));

        SubmitReturnGoodLogistics4DistributionRequestDto Parcel(Guid courierId) => new()
        {
            MainDistributionOrderId = mainOrder.MainDistributionOrderId, SubDistributionOrderId = subOrderId, DisputeId = record.DisputeId, LogisticsId = courierId, LogisticsNo = "SF100"
        };
        // A logistics id that matches no company is refused, and the known courier is accepted.
        Assert.Equal("", await _service.SubmitReturnGoodLogistics4DistributionAsync(Parcel(Guid.NewGuid())));
        Assert.Equal("ok", await _service.SubmitReturnGoodLogistics4DistributionAsync(Parcel(courier.Id)));
    }

    [Fact]
    public void A_callback_verifies_only_with_the_signature_of_its_own_text()
    {
        // Builds the callback fields with the given status; failReason is null.
        Dictionary<string, object> Callback(string status) => new() { ["requestId"] = "r1", ["distributionTradeId"] = "t1", ["distributionTradeStatus"] = status, ["failReason"] = null };
        var signature = Convert.ToBase64String(_fixture.LinkedMallKey.SignData(
            Encoding.UTF8.GetBytes("distributionTradeId=t1&distributionTradeStatus=NORMAL_CLOSE&requestId=r1"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        var signed = Callback("NORMAL_CLOSE");
        signed["signature"] = signature;
        signed["signatureMethod"] = "RSA2";
        // The RSA2 signature over the callback's own text verifies.
        Assert.True(QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Verify(signed));
        var changed = Callback("ABNORMAL_CLOSE");
        changed["signature"] = signature;
        // The same signature fails once the status changes, because the signed text no longer
        // matches.
        Assert.False(QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Verify(changed));
    }
}
