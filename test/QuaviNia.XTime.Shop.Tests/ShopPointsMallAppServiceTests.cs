/*
 * Checks that points-mall activities made through the admin service appear, filtered correctly, in
 * the storefront's points mall. The one test seeds goods with a single SKU, then creates, updates
 * and revokes activities for it as an admin. Afterwards it reads what the storefront offers. The
 * static Activity helper builds every create and update request here and is also used by the order
 * tests.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Service;
using QuaviNia.XTime.Shop.Service.Dto.Admin;
using QuaviNia.XTime.Shop.Shop.Dto.PointsMall;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Points-mall activities made by the admin and the goods the storefront offers for points.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopPointsMallAppServiceTests
{
    private readonly ShopFixture _fixture;

    public ShopPointsMallAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Every activity built here runs 10 days from its start and allows 2 per buyer. It releases 10
    /// units of its one SKU for the given points plus 5 money.
    /// </summary>
    internal static CreateShopPointsMallActivityRequestDto Activity(string site, string name, DateTime start, Guid skuId, int points) => new()
    {
        SiteCode = site, Name = name, StartTime = start, EndTime = start.AddDays(10), LimitCount = 2, Status = XTime.Enum.Status.NOMAL,
        ShopGoodSku = { new ShopGoodSkuDto { SkuId = skuId, ReleaseCount = 10, Points = points, Money = 5M } }
    };

    [Fact]
    public async Task Admin_activities_are_offered_in_the_points_mall()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("茶壶", GoodsSeed.Sku("红", 50M, 20)));
        var skuId = (await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == goods.GoodsId)).Single().Id;
        var admin = _fixture.Get<IShopPointsMallActivityAdminAppService>();
        using var _ = _fixture.SignIn(Guid.NewGuid());

        Assert.True((await admin.CreateShopPointsMallActivityAsync(Activity(seed.Site, "春", DateTime.Now.AddHours(-1), skuId, 100))).Result);
        // Starting now, this activity falls inside spring's 10 days for the same SKU and is
        // refused.
        Assert.False((await admin.CreateShopPointsMallActivityAsync(Activity(seed.Site, "重叠", DateTime.Now, skuId, 90))).Result);
        // Twenty days ahead lies past spring's end, so this one is accepted.
        Assert.True((await admin.CreateShopPointsMallActivityAsync(Activity(seed.Site, "夏", DateTime.Now.AddDays(20), skuId, 90))).Result);
        var page = await admin.GetShopPointsMallActivityPageAsync(new GetShopPointsMallActivityPageRequestDto { SiteCode = seed.Site, PageIndex = 1, PageSize = 10 });
        var (summer, spring) = (page.Items.Single(x => x.Name == "夏"), page.Items.Single(x => x.Name == "春"));
        // Summer has not started and spring is running; spring's release total is the 10 of its
        // one SKU.
        Assert.Equal((ProbabilityGamesType.unstart, ProbabilityGamesType.active, 10), (summer.ActivityType, spring.ActivityType, spring.ReleaseTotalCount));

        var update = Activity(seed.Site, "夏+", DateTime.Now.AddDays(20), skuId, 80);
        // The update renames summer and lowers its points to 80.
        Assert.True((await admin.UpdateShopPointsMallActivityAsync(summer.Id, update)).Result);
        // The same request is refused for the running spring activity.
        Assert.False((await admin.UpdateShopPointsMallActivityAsync(spring.Id, update)).Result);
        Assert.Equal(80, (await admin.GetShopPointsMallActivityAsync(summer.Id)).ShopGoodSkuDto.Single().Points);
        // Once revoked, summer is found under the revoke filter by the name the update gave it.
        Assert.True((await admin.UpdateShopPointsMallActivityStatusAsync(summer.Id, new UpdateShopPointsMallActivityStatusRequestDto { Status = XTime.Enum.Status.REVOKE })).Result);
        var revoked = await admin.GetShopPointsMallActivityPageAsync(new GetShopPointsMallActivityPageRequestDto { SiteCode = seed.Site, ActivityType = ProbabilityGamesType.revoke, PageIndex = 1, PageSize = 10 });
        Assert.Equal("夏+", revoked.Items.Single().Name);
        // With no exchanges yet, spring still has all 10 units left.
        Assert.Equal((10, 0), ((await admin.GetShopPointsMallActivityDataAsync(spring.Id)).RemainderCount, (await admin.GetShopPointsMallActivityDataAsync(spring.Id)).ExchangeCount));

        var mall = _fixture.Get<IShopPointsMallAppService>();
        var offered = await mall.GetPointsMallGoodsPageAsync(new GetPointsMallGoodsPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, PageIndex = 1, PageSize = 10 });
        // Only spring is offered, summer being revoked and not yet started.
        var item = offered.Items.Single();
        Assert.Equal((spring.Id, 100, "茶壶"), (item.ActivityId, item.Points, item.GoodsName));
        // A points range of 1 to 50 leaves out spring's 100.
        Assert.Empty((await mall.GetPointsMallGoodsPageAsync(new GetPointsMallGoodsPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, StartPoints = 1, EndPoints = 50, PageIndex = 1, PageSize = 10 })).Items);
        // An unknown channel is offered nothing.
        Assert.Empty((await mall.GetPointsMallGoodsPageAsync(new GetPointsMallGoodsPageRequestDto { SiteCode = seed.Site, ChannelCode = "nochannel", PageIndex = 1, PageSize = 10 })).Items);
        var detail = await mall.GetPointsMallGoodsAsync(new GetPointsMallGoodsRequestDto { ActivityId = item.ActivityId, ActivityGoodsId = item.ActivityGoodsId });
        Assert.Equal((ProbabilityGamesType.Ongoing, "红", "茶壶"), (detail.PointsMallActivityGoods.ActivityType, detail.PointsMallGoodSku.Name, detail.PointsMallGoods.Name));
    }
}
