using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The shopper's promotions and group buys. The list reads a site channel's promotions (SiteCode, ChannelCode), made by the
/// admin's jobs; they list their goods, since a promotion of all goods would meet every other test.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopMarketingPublicAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopMarketingPublicAppService _service;

    public ShopMarketingPublicAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopMarketingPublicAppService>();
    }

    [Fact]
    public async Task Promotions_running_and_to_come_with_their_member_levels()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 5), GoodsSeed.Sku("3kg", 30M, 5)));
        var level = new UserLevels { Name = "金牌", Type = ShopUserLevelType.Level2, Status = Status.Display };
        await _fixture.InsertAsync(level);
        using var signIn = _fixture.SignIn(Guid.NewGuid());
        var admin = _fixture.Get<IShopMarketingAdminAppService>();
        var display = new ShopMarketingStatusUpdateDto { Status = Status.Display };
        async Task<Guid> Promotion(string title, int startDays, int endDays, int sku)
        {
            await admin.CreateAsync(new ShopMarketingCreateDto
            {
                SiteCode = seed.Site, ChannelCode = seed.Channel, Title = title, Type = ShopMarketingType.SeckillActivity, GoodsJoinType = ShopMarketingGoodsJoinType.part,
                StartTime = DateTime.Now.AddDays(startDays), EndTime = DateTime.Now.AddDays(endDays), LevelIds = new() { level.Id }, UseCoupon = true, Config = "{}",
                GoodsList = new() { new ShopMarketingActivityGoodsDto { GoodsId = goods.GoodsId, SkuId = goods.SkuInfoDtos[sku].SkuId, GoodType = ShopMarketingGoodType.Normal, PresentPrice = 5M, Stock = 5 } }
            });
            return (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == title && x.SiteCode == seed.Site)).Single().Id;
        }
        // The admin shows a promotion to come, or one without goods, by updating it with the status Display.
        async Task ShowByUpdate(Guid id, string title, int startDays, int endDays, int? sku) => Assert.True((await admin.UpdateMarketingFunctionAsync(id, new ShopMarketingUpdateDto
        {
            Title = title, Type = ShopMarketingType.Seckill, GoodsJoinType = ShopMarketingGoodsJoinType.Part, Config = "{}", Status = Status.Display,
            StartTime = DateTime.Now.AddDays(startDays), EndTime = DateTime.Now.AddDays(endDays),
            MarketingGoodsSku = sku == null ? null : new() { (ShopMarketingGoodType.Sku, goods.GoodsId, goods.SkuInfoDtos[sku.Value].SkuId, 0) }
        })).Result);
        await admin.UpdateMarketingStatusFunctionAsync(await Promotion("进行中", -1, 1, 0), display);
        await ShowByUpdate(await Promotion("预告", 2, 3, 1), "预告", 2, 3, 1);
        var closed = await Promotion("关闭", -1, 1, 2);
        await admin.UpdateMarketingStatusFunctionAsync(closed, display);
        await admin.UpdateMarketingStatusFunctionAsync(closed, new ShopMarketingStatusUpdateDto { Status = Status.Close });
        await ShowByUpdate(await Promotion("无商品", 5, 6, 2), "无商品", 5, 6, null);
        var request = new GetShopMarketingListRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel };

        var list = await _service.GetShopMarketingListAsync(request);

        Assert.Equal(new[] { "进行中", "预告" }, list.Select(x => x.Title));
        Assert.Equal((ShopMarketingStatus.InProgress, ShopMarketingStatus.UpComing), (list[0].ShopMarketingStatus, list[1].ShopMarketingStatus));
        Assert.Equal("金牌", Assert.Single(list[0].LevelInfos).Name);
        request.ShopMarketingStatus = ShopMarketingStatus.UpComing;
        Assert.Equal("预告", Assert.Single(await _service.GetShopMarketingListAsync(request)).Title);
        request.ChannelCode = "nope";
        Assert.Empty(await _service.GetShopMarketingListAsync(request));
    }

    [Fact]
    public async Task Open_group_buys_of_a_sku_and_one_group_buy_with_its_paid_members()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var (leader, member) = (new Domain.Users.Users(Guid.NewGuid()) { Name = "团长" }, new Domain.Users.Users(Guid.NewGuid()) { Name = "团员" });
        await _fixture.InsertAsync(leader, member);
        await _fixture.InsertAsync(new UserExtends { UserId = leader.Id, Avatar = "a.png" });
        var skuId = Guid.NewGuid();
        var open = new MarketingGroupBuy { SkuId = skuId, GroupUser = leader.Id, GroupNumber = 3, Status = ShopMarketingGroupBuyStatus.NotCompleted, CreateTime = DateTime.Now };
        await _fixture.InsertAsync(open, new MarketingGroupBuy { SkuId = skuId, GroupUser = leader.Id, GroupNumber = 2, Status = ShopMarketingGroupBuyStatus.Completed });
        await _fixture.InsertAsync(
            new MarketingGroupBuyOrder { GroupBuyId = open.Id, UserId = leader.Id, PaymentStatus = ShopPaymentStatus.Paid },
            new MarketingGroupBuyOrder { GroupBuyId = open.Id, UserId = member.Id, PaymentStatus = ShopPaymentStatus.Paid },
            new MarketingGroupBuyOrder { GroupBuyId = open.Id, UserId = Guid.NewGuid() });

        var page = await _service.GetShopMarketingGroupBuyPageAsync(new GetShopMarketingGroupBuyPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, SkuId = skuId, PageIndex = 1, PageSize = 10 });
        var detail = await _service.GetShopMarketingGroupBuyAsync(open.Id);

        var listed = Assert.Single(page.Items);
        Assert.Equal((open.Id, 1, "a.png"), (listed.Id, listed.RemainderNumber, listed.Avatar));
        Assert.Equal((1, "a.png"), (detail.RemainderNumber, detail.Avatar));
        Assert.Equal(new[] { "团员", "团长" }, detail.GroupBuyOrders.Select(x => x.UserName).Order());
        Assert.Equal(Guid.Empty, (await _service.GetShopMarketingGroupBuyAsync(Guid.NewGuid())).Id);
    }
}
