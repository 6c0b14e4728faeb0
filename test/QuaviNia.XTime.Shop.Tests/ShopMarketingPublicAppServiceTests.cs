/*
 * Exercises the shopper-facing promotion service. Promotions are made through the admin service
 * for a seed's site and channel, then read back by the shopper's list, related-goods and group-buy
 * calls. The group-buy test goes through OrderFlow, placing and paying orders for a leader and a
 * member, and after each step checks the group's remaining count, the order's status and each
 * line's price. The fixture writes the users, levels and user extras that the service's replies
 * include.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The shopper's promotions and group buys. The list reads a site channel's promotions (SiteCode, ChannelCode), made by the
/// admin's jobs; they list their goods, since a promotion of all goods would meet every other test.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopMarketingPublicAppServiceTests
{
    /// <summary>
    /// Shared across the collection, so rows written here stay visible to the other tests in it.
    /// </summary>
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
        // A member level that each promotion below links through LevelIds.
        var level = new UserLevels { Name = "金牌", Type = ShopUserLevelType.Level2, Status = Status.Display };
        await _fixture.InsertAsync(level);
        using var signIn = _fixture.SignIn(Guid.NewGuid());
        var admin = _fixture.Get<IShopMarketingAdminAppService>();
        var display = new ShopMarketingStatusUpdateDto { Status = Status.Display };
        // Creates an older-form promotion for one of the three SKUs, indexed 0 to 2, and finds its
        // id by title and site.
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
        // Running now, so showing it through the status call works.
        await admin.UpdateMarketingStatusFunctionAsync(await Promotion("进行中", -1, 1, 0), display);
        // Starts in two days, so it is shown by an update; the status call refuses promotions not
        // yet in their time.
        await ShowByUpdate(await Promotion("预告", 2, 3, 1), "预告", 2, 3, 1);
        // Shown and then closed.
        var closed = await Promotion("关闭", -1, 1, 2);
        await admin.UpdateMarketingStatusFunctionAsync(closed, display);
        await admin.UpdateMarketingStatusFunctionAsync(closed, new ShopMarketingStatusUpdateDto { Status = Status.Close });
        // Created on the third SKU, then updated with no SKU list and shown, five days ahead.
        await ShowByUpdate(await Promotion("无商品", 5, 6, 2), "无商品", 5, 6, null);
        var request = new GetShopMarketingListRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel };

        var list = await _service.GetShopMarketingListAsync(request);

        // Only the running and upcoming promotions are listed, running first; the closed promotion
        // and the one without goods are left out.
        Assert.Equal(new[] { "进行中", "预告" }, list.Select(x => x.Title));
        Assert.Equal((ShopMarketingStatus.InProgress, ShopMarketingStatus.UpComing), (list[0].ShopMarketingStatus, list[1].ShopMarketingStatus));
        // The level's name comes back with the promotion.
        Assert.Equal("金牌", Assert.Single(list[0].LevelInfos).Name);
        Assert.Equal(level.Id, Assert.Single((await admin.GetMarketingDetailFunctionAsync(list[0].Id)).Marketing.LevelIds));
        // Filtering by UpComing leaves only the promotion to come.
        request.ShopMarketingStatus = ShopMarketingStatus.UpComing;
        Assert.Equal("预告", Assert.Single(await _service.GetShopMarketingListAsync(request)).Title);
        // Another channel code gives an empty list.
        request.ChannelCode = "nope";
        Assert.Empty(await _service.GetShopMarketingListAsync(request));
    }

    [Fact]
    public async Task A_running_promotion_of_a_sku_shows_its_other_skus()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 5)));
        var (sku1, sku2) = (goods.SkuInfoDtos[0].SkuId, goods.SkuInfoDtos[1].SkuId);
        // One running promotion that holds both SKUs.
        await seed.PromotionAsync(ShopMarketingType.SeckillActivity, ShopMarketingGoodsJoinType.part, null, null, (goods.GoodsId, sku1, 5), (goods.GoodsId, sku2, 5));

        var related = await _service.GetShopMarketingGoodsAsync(sku1);

        // Asking by the 1kg SKU lists only the other SKU; the SKU asked for is left out.
        Assert.Equal(sku2, Assert.Single(related.SKUGoods).SKUId);
        // For an unknown SKU, SKUGoods is null rather than empty.
        Assert.Null((await _service.GetShopMarketingGoodsAsync(Guid.NewGuid())).SKUGoods);
    }

    [Fact]
    public async Task A_group_buy_sells_at_its_price_lists_open_groups_and_completes_on_the_second_payment()
    {
        var flow = new OrderFlow(_fixture);
        var leader = await flow.BuyerAsync();
        var member = await flow.BuyerOfAsync(leader);
        // These names are read back from the group's orders below.
        await _fixture.InsertAsync(new Domain.Users.Users(leader.UserId) { Name = "团长" }, new Domain.Users.Users(member.UserId) { Name = "团员" });
        // The avatar that the list of open groups shows.
        await _fixture.InsertAsync(new UserExtends { UserId = leader.UserId, Avatar = "a.png" });
        await leader.Seed.PromotionAsync(ShopMarketingType.GroupBuying, ShopMarketingGoodsJoinType.part, null, null, (leader.GoodsId, leader.SkuId, 10));
        // The leader opens a group with 2 units, paying 18, which is 9 each.
        var opened = await flow.PlaceAsync(leader, OrderFlow.Order(leader, 2));
        await flow.PayAsync(leader, opened.TotalOrderId);
        var request = new GetShopMarketingGroupBuyPageRequestDto { SiteCode = leader.Seed.Site, ChannelCode = leader.Seed.Channel, SkuId = leader.SkuId, PageIndex = 1, PageSize = 10 };

        var listed = Assert.Single((await _service.GetShopMarketingGroupBuyPageAsync(request)).Items);

        // One more member is needed to fill the group.
        Assert.Equal((18M, 1, "a.png"), (opened.TotalPayMoney, listed.RemainderNumber, listed.Avatar));
        // Joining a group id that does not exist throws.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => flow.PlaceAsync(member, OrderFlow.Order(member, 1, groupBuyId: Guid.NewGuid())));
        // The member joins the listed group with 1 unit, paying 9.
        var joined = await flow.PlaceAsync(member, OrderFlow.Order(member, 1, groupBuyId: listed.Id));
        await flow.PayAsync(member, joined.TotalOrderId);
        var detail = await _service.GetShopMarketingGroupBuyAsync(listed.Id);
        // The second payment fills the group, so no places remain and the leader's order moves to
        // awaiting shipment.
        Assert.Equal((9M, 0, OrderStatus.AwaitingShipment), (joined.TotalPayMoney, detail.RemainderNumber, (await _fixture.ListAsync<TotalOrders>(x => x.Id == opened.TotalOrderId)).Single().Status));
        Assert.Equal(new[] { "团员", "团长" }, detail.GroupBuyOrders.Select(x => x.UserName).Order());
        // A full group is no longer listed.
        Assert.Empty((await _service.GetShopMarketingGroupBuyPageAsync(request)).Items);
        // An unknown id yields a group with an empty id.
        Assert.Equal(Guid.Empty, (await _service.GetShopMarketingGroupBuyAsync(Guid.NewGuid())).Id);

        // The newer form's rows have no price: the line keeps its list price.
        var plain = await flow.BuyerAsync();
        // A shown newer-form group buy of two people within 24 hours; its rows carry no present
        // price.
        await plain.Seed.ShownPromotionAsync(ShopMarketingType.GroupBuying, ShopMarketingGoodsJoinType.Part, plain.GoodsId, plain.SkuId, "{\"GroupNumber\":2,\"GroupTimeLimit\":24}");
        // The order pays the SKU's list price of 10.
        Assert.Equal(10M, (await flow.PlaceAsync(plain, OrderFlow.Order(plain, 1))).TotalPayMoney);
    }
}
