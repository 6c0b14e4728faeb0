using Microsoft.AspNetCore.Http;
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.User;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>A buyer with an address, of goods of their own (SKU 1kg at 10, stock 5, at most 3 a buyer).</summary>
public sealed record Buyer(GoodsSeed Seed, Guid GoodsId, Guid SkuId, Guid UserId, Guid AddressId);

/// <summary>
/// The buyer's side of an order as the host runs it: goods made by the goods admin, the order placed with the sign,
/// the BaoFu pay request and BaoFu's notice.
/// </summary>
public sealed class OrderFlow
{
    private readonly ShopFixture _fixture;

    public OrderFlow(ShopFixture fixture) => _fixture = fixture;

    private IShopOrdersAppService Service => _fixture.Get<IShopOrdersAppService>();

    /// <summary>A buyer of goods of their own; a mall goods is the mall's item 60001 and its SKU 600011 at its cost 19.99.</summary>
    public async Task<Buyer> BuyerAsync(bool mallGoods = false, string mobile = "13800000000")
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var request = seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5));
        if (mallGoods)
        {
            (request.GoodsBasicInfo.ItemId, request.GoodsBasicInfo.LMItemId, request.GoodsSkus[0].LMSkuId, request.GoodsSkus[0].CostPrice) = (60001, "60001", 600011, 19.99M);
        }

        var goods = await seed.CreateAsync(request);
        return await BuyerOfAsync(new Buyer(seed, goods.GoodsId, goods.SkuInfoDtos[0].SkuId, default, default), mobile);
    }

    /// <summary>Another buyer, with an address, of the given buyer's goods.</summary>
    public async Task<Buyer> BuyerOfAsync(Buyer buyer, string mobile = "13800000000")
    {
        var address = new UserAddresses(Guid.NewGuid()) { SiteCode = buyer.Seed.Site, UserId = Guid.NewGuid(), ProvinceName = "北京市", CityName = "北京市", CountyName = "朝阳区", Address = "建国路1号", UserName = "张三", Mobile = mobile };
        await _fixture.InsertAsync(address);
        return buyer with { UserId = address.UserId, AddressId = address.Id };
    }

    public static CreateShopOrderRequestDto Order(Buyer buyer, int count, Guid? userCouponId = null, Guid? groupBuyId = null) => new()
    {
        SiteCode = buyer.Seed.Site, ChannelCode = buyer.Seed.Channel, OrderSource = OrderSource.Shop, DeliveryType = DeliveryType.Logistics,
        ShopOrder = new CreateShopOrderDto
        {
            ShopOrderGoodsSkuDto = new() { new ShopOrderGoodsSkuDto { SkuId = buyer.SkuId, SkuGoodsCount = count } },
            UserAddressesId = buyer.AddressId, UserCouponId = userCouponId, GroupBuyId = groupBuyId
        }
    };

    /// <summary>Places the order as the buyer, with the given header sign or a fresh one.</summary>
    public async Task<CreateShopOrderResponseDto> PlaceAsync(Buyer buyer, CreateShopOrderRequestDto input, string sign = null)
    {
        using var _ = _fixture.SignIn(buyer.UserId);
        sign ??= await Service.OrderSignGenerateFunctionAsync(new ShopOrderSignGenerateRequestDto { SkuIds = new() { buyer.SkuId } });
        var httpContext = new DefaultHttpContext();
        httpContext.Request.Headers["__sosign"] = sign;
        _fixture.Get<IHttpContextAccessor>().HttpContext = httpContext;
        return await Service.CreateOrderFunctionAsync(input);
    }

    /// <summary>Pays the total order through BaoFu and the payment service's notice.</summary>
    public async Task PayAsync(Buyer buyer, Guid totalOrderId)
    {
        var clientCode = "client-" + Guid.NewGuid().ToString("N")[..8];
        var client = new ApplicationClients(Guid.NewGuid()) { Code = clientCode, Config = "{\"PlatformAppId\":\"wx-app\"}" };
        await _fixture.InsertAsync(client);
        await _fixture.InsertAsync(new UserLoginProviders(Guid.NewGuid()) { ApplicationClientId = client.Id, UserId = buyer.UserId, Openid = "o-" + buyer.UserId, SubscribeTime = DateTime.Now });
        using (_fixture.SignIn(buyer.UserId))
        {
            var pay = await Service.ShopOrderPayFunctionAsync(new ShopOrderPayRequestDto
            {
                TotalOrderRequestDto = new TotalOrderRequestDto { SiteCode = buyer.Seed.Site, TotalOrderId = totalOrderId, ClientId = clientCode },
                PayMethod = PayMethod.BaoFuWeChat, UnifiedOrderCreateRequestDto = new UnifiedOrderCreateRequestDto()
            });
            Assert.Equal("wx-app", ((Dictionary<string, string>)pay.Data)["AppId"]);
        }

        // BaoFu sends its notice with no one signed in.
        var totalNo = (await _fixture.ListAsync<TotalOrders>(x => x.Id == totalOrderId)).Single().TotalNo;
        var record = (await _fixture.ListAsync<OrderUserPayBehaviorRecord>(x => x.BusinessNo == totalNo)).Single();
        var paid = await Service.OrderPayCallbackBaoFuFunctionAsync(new ShopOrderPayBfCallBackRequestDto { OutTradeNo = record.OutTradeNumber, TxnState = "SUCCESS", TradeNo = "BF-" + totalNo, SuccAmt = "2000" });
        Assert.Equal(totalOrderId, paid.TotalOrderId);
    }
}
