/*
 * Exercises the admin promotion service against a shared fixture. Each test seeds goods, signs in
 * as a new user and calls the service, then reads the stored Marketing, MarketingActivityGoods,
 * GoodsSKU and MarketingConfig rows back through the fixture to check what was written. Two
 * request shapes are built: Promotion for the newer form with per-SKU limits, and Seckill for the
 * older site-and-channel form with price and stock. Most service calls return only a result flag,
 * so each test finds its created promotions again by their unique titles. Several tests depend on
 * call order, such as showing one promotion before another on the same SKU is tried.
 */
using Newtonsoft.Json.Linq;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The admin's promotions. Promotions are not kept apart by app, so each test finds its own by a title of its own, and
/// windows that must not meet other tests' promotions lie far ahead.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopMarketingAdminAppServiceTests
{
    /// <summary>
    /// Shared across the collection, so rows written here stay visible to the other tests in it.
    /// </summary>
    private readonly ShopFixture _fixture;
    private readonly IShopMarketingAdminAppService _service;

    public ShopMarketingAdminAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        // Resolved once per test instance from the fixture's container.
        _service = fixture.Get<IShopMarketingAdminAppService>();
    }

    /// <summary>
    /// Builds the newer form of a seckill on sites s1 and s2, with part of the goods joining. Each
    /// (goods, SKU, limit) triple becomes one SKU-typed entry. An empty list gives a promotion
    /// without goods, which several tests use.
    /// </summary>
    private static ShopMarketingUpdateDto Promotion(string title, DateTime start, DateTime end, params (Guid GoodsId, Guid SkuId, int Limit)[] skus) => new()
    {
        AppId = Guid.NewGuid(), Title = title, StartTime = start, EndTime = end, Type = ShopMarketingType.Seckill, GoodsJoinType = ShopMarketingGoodsJoinType.Part,
        SiteIds = new() { "s1", "s2" }, ShowOriginGoodsPrice = true, Config = "{}",
        MarketingGoodsSku = skus.Select(x => (ShopMarketingGoodType.Sku, x.GoodsId, x.SkuId, x.Limit)).ToList()
    };

    /// <summary>A goods with two SKUs, and a promotion of its first SKU created through the service; the promotion's id.</summary>
    private async Task<(GoodsSKU Sku1, GoodsSKU Sku2, Guid MarketingId, ShopMarketingUpdateDto Request)> CreateAsync(DateTime start, DateTime end)
    {
        // A new seed on each call gives a site of its own, which also makes the promotion's title
        // below unique.
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 10), GoodsSeed.Sku("2kg", 20M, 5)));
        var skus = await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == goods.GoodsId);
        // The SKUs are picked out by name, so the order of the listed rows is not relied on.
        var (sku1, sku2) = (skus.Single(x => x.Name == "1kg"), skus.Single(x => x.Name == "2kg"));
        var request = Promotion("秒杀-" + seed.Site, start, end, (goods.GoodsId, sku1.Id, 2));
        // Signs in as a new user for the service call; disposing the handle at the method's end
        // signs out again.
        using var _ = _fixture.SignIn(Guid.NewGuid());
        Assert.True((await _service.AddMarketingFunctionAsync(request)).Result);
        // The add call returns only a flag, so the id is read back from the stored row with the
        // title, which the seed's site made unique.
        return (sku1, sku2, (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == request.Title)).Single().Id, request);
    }

    [Fact]
    public async Task Create_page_and_get_a_promotion_with_its_skus_and_their_limits()
    {
        // The end is set to 10:00 on its day, so the stretch of the end time checked below can be
        // seen.
        var (sku1, _, id, request) = await CreateAsync(DateTime.Now.AddDays(100), DateTime.Now.AddDays(101).Date.AddHours(10));
        using var _ = _fixture.SignIn(Guid.NewGuid());

        var listed = Assert.Single((await _service.GetMarketingPageFunctionAsync(new ShopMarketingPageRequestDto { Title = request.Title, MaxResultCount = 10 })).Items);
        // Only the 1kg SKU joined, so the total stock is its 10, not the 15 of both SKUs. A
        // promotion due in 100 days stays Pending.
        Assert.Equal((Status.Pending, 10M), (listed.Status, listed.TotalStock));
        var detail = await _service.GetMarketingDetailFunctionAsync(id);
        // The stored end becomes the last second of its day: 10:00 on day 101 is read back as
        // 23:59:59 of that day.
        Assert.Equal((true, request.EndTime.Date.AddDays(1).AddSeconds(-1)), (detail.Result, detail.Marketing.EndTime));
        // The request's site list is kept in the config JSON, joined by semicolons.
        Assert.Equal("s1;s2", JObject.Parse(detail.Marketing.Config)["SiteIds"]!.Value<string>());
        // The promotion's limit of 2 is written into the SKU's own AdditionalInfo JSON.
        Assert.Equal(2, JObject.Parse((await _fixture.ListAsync<GoodsSKU>(x => x.Id == sku1.Id)).Single().AdditionalInfo)[GoodsConsts.CommonGoods.SecKillGoodsLimit]!.Value<int>());
        Assert.Equal(ShopMarketingType.Seckill, (await _fixture.ListAsync<MarketingActivityGoods>(x => x.MarketingId == id)).Single().Type);

        // An unknown id yields a failed result rather than an exception.
        Assert.False((await _service.GetMarketingDetailFunctionAsync(Guid.NewGuid())).Result);
        // Start and end are swapped, so the add is refused.
        Assert.False((await _service.AddMarketingFunctionAsync(Promotion("倒置", request.EndTime, request.StartTime))).Result);
        // This title begins with the first one's, so the title filter below matches both
        // promotions.
        Assert.True((await _service.AddMarketingFunctionAsync(Promotion(request.Title + "-2", request.StartTime, request.EndTime))).Result);
        // MaxResultCount 1 cuts the page to one item.
        Assert.Single((await _service.GetMarketingPageFunctionAsync(new ShopMarketingPageRequestDto { Title = request.Title, MaxResultCount = 1 })).Items);
        // GetAll returns both matches in spite of the page size of 1.
        Assert.Equal(2, (await _service.GetMarketingPageFunctionAsync(new ShopMarketingPageRequestDto { Title = request.Title, MaxResultCount = 1, GetAll = true })).Items.Count);
    }

    [Fact]
    public async Task Update_refuses_another_type_and_replaces_the_promotion_goods()
    {
        // Days 200 to 201, a window no other test's promotion shares.
        var (_, sku2, id, request) = await CreateAsync(DateTime.Now.AddDays(200), DateTime.Now.AddDays(201));
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Same title and window, differing from the stored promotion only in type.
        var otherType = Promotion(request.Title, request.StartTime, request.EndTime);
        otherType.Type = ShopMarketingType.NthDiscount;
        var refused = await _service.UpdateMarketingFunctionAsync(id, otherType);
        // The type change is reported by this message, with Result true, as the test expects.
        Assert.Equal((true, "活动类型与原发布类型不一致"), (refused.Result, refused.Message));

        // The new goods list holds only the 2kg SKU, with limit 3.
        var update = Promotion(request.Title + "2", request.StartTime, request.EndTime, (sku2.GoodsId, sku2.Id, 3));
        Assert.True((await _service.UpdateMarketingFunctionAsync(id, update)).Result);
        // The 1kg row is gone, so the update replaces the rows rather than adding to them.
        var row = Assert.Single(await _fixture.ListAsync<MarketingActivityGoods>(x => x.MarketingId == id));
        Assert.Equal((sku2.Id, 3, ShopMarketingType.Seckill), (row.SkuId, row.GoodsLimit, row.Type));
        // An update of an unknown id fails.
        Assert.False((await _service.UpdateMarketingFunctionAsync(Guid.NewGuid(), update)).Result);
    }

    [Fact]
    public async Task Show_a_promotion_only_in_its_time_and_without_a_running_one_on_its_skus()
    {
        // Runs from an hour ago to two hours ahead, on the 1kg SKU.
        var (sku1, _, running, _) = await CreateAsync(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(2));
        // Built on goods of its own and not due to start for 300 days.
        var later = (await CreateAsync(DateTime.Now.AddDays(300), DateTime.Now.AddDays(301))).MarketingId;
        // Same SKU and same window as the running promotion.
        var clashing = Promotion("撞车-" + Guid.NewGuid(), DateTime.Now.AddHours(-1), DateTime.Now.AddHours(2), (sku1.GoodsId, sku1.Id, 1));
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Its result is not asserted; the Single lookup below still requires the row to exist.
        await _service.AddMarketingFunctionAsync(clashing);
        var clashingId = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == clashing.Title)).Single().Id;
        var display = new ShopMarketingStatusUpdateDto { Status = Status.Display };

        // Order matters: the running promotion is shown first, so the clash on its SKU is refused
        // below.
        Assert.True((await _service.UpdateMarketingStatusFunctionAsync(running, display)).Result);
        // Not yet in its time, so it cannot be shown.
        Assert.False((await _service.UpdateMarketingStatusFunctionAsync(later, display)).Result);
        // Its time covers now, but the 1kg SKU is already in a shown, running promotion.
        Assert.False((await _service.UpdateMarketingStatusFunctionAsync(clashingId, display)).Result);
        var statuses = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Id == running || x.Id == later || x.Id == clashingId)).ToDictionary(x => x.Id, x => x.Status);
        // The refused status changes left both rows Pending.
        Assert.Equal((Status.Display, Status.Pending, Status.Pending), (statuses[running], statuses[later], statuses[clashingId]));
        // The running promotion ends the test closed rather than shown.
        await _service.UpdateMarketingStatusFunctionAsync(running, new ShopMarketingStatusUpdateDto { Status = Status.Close });
    }

    [Fact]
    public async Task Showing_a_promotion_in_the_time_of_a_shown_one_is_refused_and_changes_nothing()
    {
        // Days 900 to 903 on the 1kg SKU; it is shown below by an update that carries Status
        // Display.
        var (_, sku2, shownId, shown) = await CreateAsync(DateTime.Now.AddDays(900), DateTime.Now.AddDays(903));
        // Days 901 to 902 lie inside the shown promotion's window; it is created without goods.
        var inside = Promotion("其间-" + Guid.NewGuid(), DateTime.Now.AddDays(901), DateTime.Now.AddDays(902));
        using var _ = _fixture.SignIn(Guid.NewGuid());
        shown.Status = Status.Display;
        Assert.True((await _service.UpdateMarketingFunctionAsync(shownId, shown)).Result);
        Assert.True((await _service.AddMarketingFunctionAsync(inside)).Result);
        var insideId = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == inside.Title)).Single().Id;

        // Only the 2kg SKU is added, which the shown promotion does not hold, so the refusal comes
        // from the overlapping time.
        var show = Promotion(inside.Title + "改", inside.StartTime, inside.EndTime, (sku2.GoodsId, sku2.Id, 1));
        show.Status = Status.Display;
        Assert.False((await _service.UpdateMarketingFunctionAsync(insideId, show)).Result);

        // The refused update saved neither the new title nor the status.
        Assert.Equal((inside.Title, Status.Pending), (await _fixture.ListAsync<Marketing.Marketing>(x => x.Id == insideId)).Select(x => (x.Title, x.Status)).Single());
    }

    [Fact]
    public async Task Update_of_a_promotion_not_shown_closes_the_others_of_its_skus_in_its_time()
    {
        // Days 600 to 602 on the 1kg SKU, not shown.
        var (sku1, sku2, id, request) = await CreateAsync(DateTime.Now.AddDays(600), DateTime.Now.AddDays(602));
        // sameSku overlaps (days 601 to 603) on the 1kg SKU, otherSku overlaps on the 2kg SKU, and
        // otherTime holds the 1kg SKU in days 700 to 701, outside the window.
        var sameSku = Promotion("同款-" + Guid.NewGuid(), DateTime.Now.AddDays(601), DateTime.Now.AddDays(603), (sku1.GoodsId, sku1.Id, 1));
        var otherSku = Promotion("别款-" + Guid.NewGuid(), DateTime.Now.AddDays(601), DateTime.Now.AddDays(603), (sku2.GoodsId, sku2.Id, 1));
        var otherTime = Promotion("别时-" + Guid.NewGuid(), DateTime.Now.AddDays(700), DateTime.Now.AddDays(701), (sku1.GoodsId, sku1.Id, 1));
        using var _ = _fixture.SignIn(Guid.NewGuid());
        foreach (var other in new[] { sameSku, otherSku, otherTime })
        {
            Assert.True((await _service.AddMarketingFunctionAsync(other)).Result);
        }

        // Saving the promotion again unchanged is enough to close the other promotions of its SKUs
        // in its time.
        Assert.True((await _service.UpdateMarketingFunctionAsync(id, request)).Result);

        var statuses = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == sameSku.Title || x.Title == otherSku.Title || x.Title == otherTime.Title)).ToDictionary(x => x.Title, x => x.Status);
        // Only the promotion that shares both the SKU and the time is closed.
        Assert.Equal((Status.Close, Status.Pending, Status.Pending), (statuses[sameSku.Title], statuses[otherSku.Title], statuses[otherTime.Title]));
    }

    /// <summary>The older admin's form of a seckill of the SKU at 7, stock 5, for the seed's site and channel.</summary>
    private static ShopMarketingUpdateDto Seckill(GoodsSeed seed, GoodsSKU sku, DateTime start, DateTime end) => new()
    {
        SiteCode = seed.Site, ChannelCode = seed.Channel, Title = "秒杀-" + Guid.NewGuid(), Type = ShopMarketingType.SeckillActivity, GoodsJoinType = ShopMarketingGoodsJoinType.part,
        StartTime = start, EndTime = end, Config = "{}",
        GoodsList = new() { new ShopMarketingActivityGoodsDto { GoodsId = sku.GoodsId, SkuId = sku.Id, GoodType = ShopMarketingGoodType.Normal, PresentPrice = 7M, Stock = 5 } }
    };

    [Fact]
    public async Task Create_for_a_site_channel_writes_the_sku_terms_and_refuses_a_sku_of_a_running_promotion()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 10)));
        var sku = (await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == goods.GoodsId)).Single();
        // Runs from an hour ago to two hours ahead, so it is running once shown.
        var request = Seckill(seed, sku, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(2));
        using var _ = _fixture.SignIn(Guid.NewGuid());

        // The older form's entry point takes the seed's site and channel codes instead of an app
        // id.
        Assert.True((await _service.CreateAsync(request)).Result);

        var marketing = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == request.Title)).Single();
        // The channel code is stored as the seed's channel id, and SeckillActivity is stored as
        // Seckill.
        Assert.Equal((seed.Site, seed.ChannelId, ShopMarketingType.Seckill, Status.Pending), (marketing.SiteCode, marketing.ChannelId, marketing.Type, marketing.Status));
        var row = Assert.Single(await _fixture.ListAsync<MarketingActivityGoods>(x => x.MarketingId == marketing.Id));
        // The entry's price 7 and stock 5 are copied, and the single row is marked as the default.
        Assert.Equal((sku.Id, ShopMarketingType.Seckill, 7M, 5, true), (row.SkuId, row.Type, row.PresentPrice, row.Stock, row.IsDefault));
        Assert.True((await _service.UpdateMarketingStatusFunctionAsync(marketing.Id, new ShopMarketingStatusUpdateDto { Status = Status.Display })).Result);
        // No LevelIds were given, so the detail lists none.
        Assert.Empty((await _service.GetMarketingDetailFunctionAsync(marketing.Id)).Marketing.LevelIds);
        // A new promotion of the same SKU that overlaps the shown one is refused.
        Assert.False((await _service.CreateAsync(Seckill(seed, sku, DateTime.Now, DateTime.Now.AddHours(1)))).Result);
        // Saving the shown promotion again with its own SKU and window is refused as well.
        Assert.False((await _service.UpdateMarketingAsync(marketing.Id, Seckill(seed, sku, request.StartTime, request.EndTime))).Result);
        // An unknown site code makes the create fail.
        request.SiteCode = "nope";
        Assert.False((await _service.CreateAsync(request)).Result);
        // Closed at the end, so no shown promotion stays on the SKU.
        await _service.UpdateMarketingStatusFunctionAsync(marketing.Id, new ShopMarketingStatusUpdateDto { Status = Status.Close });
    }

    [Fact]
    public async Task Update_of_a_promotion_not_running_replaces_its_sku_terms()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 10)));
        var sku = (await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == goods.GoodsId)).Single();
        // Days 500 to 501, so the promotion is not running when it is updated.
        var request = Seckill(seed, sku, DateTime.Now.AddDays(500), DateTime.Now.AddDays(501));
        using var _ = _fixture.SignIn(Guid.NewGuid());
        await _service.CreateAsync(request);
        var id = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == request.Title)).Single().Id;
        (request.GoodsList[0].PresentPrice, request.GoodsList[0].Stock) = (6M, 3);

        Assert.True((await _service.UpdateMarketingAsync(id, request)).Result);

        var row = Assert.Single(await _fixture.ListAsync<MarketingActivityGoods>(x => x.MarketingId == id));
        // The update replaced the row's price and stock with 6 and 3.
        Assert.Equal((6M, 3), (row.PresentPrice, row.Stock));
        // An update of an unknown id fails.
        Assert.False((await _service.UpdateMarketingAsync(Guid.NewGuid(), request)).Result);
        // An update without its config fails after the old terms are deleted; they stay.
        request.Config = null;
        Assert.False((await _service.UpdateMarketingAsync(id, request)).Result);
        Assert.Single(await _fixture.ListAsync<MarketingActivityGoods>(x => x.MarketingId == id));
    }

    [Fact]
    public async Task Promotion_stats_count_paid_orders_only()
    {
        // OrderFlow takes buyers through placing and paying orders.
        var flow = new OrderFlow(_fixture);
        var buyer = await flow.BuyerAsync();
        var id = (await buyer.Seed.PromotionAsync(ShopMarketingType.SeckillActivity, ShopMarketingGoodsJoinType.part, null, null, (buyer.GoodsId, buyer.SkuId, 5))).Id;
        // Two orders of one unit each are placed and paid.
        await flow.PayAsync(buyer, (await flow.PlaceAsync(buyer, OrderFlow.Order(buyer, 1))).TotalOrderId);
        await flow.PayAsync(buyer, (await flow.PlaceAsync(buyer, OrderFlow.Order(buyer, 1))).TotalOrderId);
        // A third order is placed but never paid.
        await flow.PlaceAsync(buyer, OrderFlow.Order(buyer, 1));
        using var _ = _fixture.SignIn(Guid.NewGuid());

        var stats = await _service.GetMarketingDataAsync(id);

        // One user, two paid orders and 18 in all, 9 per order; the unpaid third order is not
        // counted.
        Assert.Equal((id, 1, 2, 18M), (stats.Id, stats.TotalUser, stats.TotalOrder, stats.TotalOrderMoney));
        // An unknown id yields stats with an empty id rather than an exception.
        Assert.Equal(Guid.Empty, (await _service.GetMarketingDataAsync(Guid.NewGuid())).Id);
    }

    [Fact]
    public async Task Config_templates_are_added_changed_paged_and_read()
    {
        var title = "模板-" + Guid.NewGuid();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // A template of type NthDiscount; its id is read back by its unique title.
        Assert.True((await _service.AddMarketingConfigFunctionAsync(new ShopMarketingConfigCreateDto { AppId = Guid.NewGuid(), Type = ShopMarketingType.NthDiscount, Title = title, Config = "{}" })).Result);
        var id = (await _fixture.ListAsync<MarketingConfig>(x => x.Title == title)).Single().Id;
        // Two promotions far ahead, days 800 to 801, without goods.
        var (linked, other) = (Promotion("联-" + title, DateTime.Now.AddDays(800), DateTime.Now.AddDays(801)), Promotion("别-" + title, DateTime.Now.AddDays(800), DateTime.Now.AddDays(801)));
        Assert.True((await _service.AddMarketingFunctionAsync(linked)).Result && (await _service.AddMarketingFunctionAsync(other)).Result);
        var (linkedRow, otherRow) = ((await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == linked.Title)).Single(), (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == other.Title)).Single());
        // Links only the first promotion to the template, writing it directly through the fixture.
        linkedRow.ConfigId = id;
        await _fixture.UpdateAsync(linkedRow);
        (linkedRow.Title, otherRow.Title) = ("联2-" + title, "别2-" + title);

        // Both rows are handed to the template update.
        var updated = await _service.UpdateMarketingConfigFunctionAsync(id, new ShopMarketingConfigUpdateDto { Title = title + "2", Config = "{\"a\":1}", Status = Status.Display, UpdateMarketings = new() { linkedRow, otherRow } });
        Assert.Equal((true, "保存成功,请您到活动的详情页发布"), (updated.Result, updated.Message));
        // Only the linked promotion took its new title, so rows not linked to the template are
        // left unchanged.
        Assert.Equal(new[] { "别-" + title, "联2-" + title }, (await _fixture.ListAsync<Marketing.Marketing>(x => x.Id == linkedRow.Id || x.Id == otherRow.Id)).Select(x => x.Title).Order());
        // An update of an unknown template fails.
        Assert.False((await _service.UpdateMarketingConfigFunctionAsync(Guid.NewGuid(), new ShopMarketingConfigUpdateDto())).Result);
        // Filters by type and title, with no status list.
        var page = await _service.GetMarketingConfigPageFunctionAsync(new ShopMarketingConfigPageRequestDto { ConditionType = ShopMarketingType.NthDiscount, Title = title, MaxResultCount = 10 });
        Assert.Equal(id, Assert.Single(page.Items).Id);
        // The template was set to Display, so a filter on Close finds nothing.
        Assert.Empty((await _service.GetMarketingConfigPageFunctionAsync(new ShopMarketingConfigPageRequestDto { ConditionType = ShopMarketingType.NthDiscount, Title = title, Status = new() { Status.Close }, MaxResultCount = 10 })).Items);
        var detail = await _service.GetMarketingConfigDetailFunctionAsync(id);
        Assert.Equal((title + "2", "{\"a\":1}"), (detail.Title, detail.Config));
        // An unknown id gives a detail without a title rather than an exception.
        Assert.Null((await _service.GetMarketingConfigDetailFunctionAsync(Guid.NewGuid())).Title);
    }

    [Fact]
    public async Task The_sku_picker_lists_the_searched_skus_in_no_running_promotion()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        // The site in the name keeps the search from matching other tests' goods.
        var name = "梨-" + seed.Site;
        var goods = await seed.CreateAsync(seed.Request(name, GoodsSeed.Sku("1kg", 10M, 10), GoodsSeed.Sku("2kg", 20M, 5)));
        var skus = await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == goods.GoodsId);
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // The 1kg SKU joins a seckill that runs from an hour ago to a day ahead.
        Assert.True((await _service.AddMarketingFunctionAsync(Promotion("秒杀-" + seed.Site, DateTime.Now.AddHours(-1), DateTime.Now.AddDays(1), (goods.GoodsId, skus.Single(x => x.Name == "1kg").Id, 2)))).Result);

        // The picker is asked for a different promotion type, searching by the goods name.
        var page = await _service.MarketingGoodsAsync(new MarketingGoodsPageRequestDto { Type = ShopMarketingType.LimitedTimeDiscount, Search = name });

        Assert.NotEmpty(page.Items);
        // Every item is the 2kg SKU, so the 1kg SKU is left out while it is in a running
        // promotion, even one of another type.
        Assert.All(page.Items, x => Assert.Equal((skus.Single(x => x.Name == "2kg").Id, name), (x.SkuId, x.GoodsInfo.Name)));
    }
}
