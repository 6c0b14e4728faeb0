/*
 * Tests the shopper's favourites service on the shared shop fixture. Each test seeds its own site,
 * channel and goods through GoodsAsync, signs in a new user, and then adds, pages, checks and
 * deletes favourites. Favourites belong to the signed-in user and are paged by site and channel.
 * The unique codes keep each test from seeing another test's rows.
 */
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Shop.Dto.ShopGoodsCollect;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class ShopGoodsCollectAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopGoodsCollectAppService _service;

    public ShopGoodsCollectAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopGoodsCollectAppService>();
    }

    /// <summary>No job of this area makes goods: a site, a channel and one SKU of a goods in the given status.</summary>
    private async Task<(string Site, string Channel, GoodsSKU Sku)> GoodsAsync(int status = 1)
    {
        var site = await _fixture.CreateSiteAsync();
        // The random eight-character suffix gives each call its own channel code, so a page
        // filtered by that channel only sees this test's favourite.
        var channel = "ch-" + Guid.NewGuid().ToString("N")[..8];
        await _fixture.InsertAsync(new Channels { Code = channel });
        // The status is passed through so a test can seed goods that are not on sale; collecting
        // succeeds under the default status 1.
        var goods = new Goods.Goods { SiteCode = site, ChannelCode = channel, Code = "G1", Name = "跑鞋", Status = status };
        await _fixture.InsertAsync(goods);
        var sku = new GoodsSKU { GoodsId = goods.Id, Code = "S1", Name = "42码", Title = "跑鞋 42码", Price = 299M, Thumb = "a.jpg", Specifications = "42" };
        await _fixture.InsertAsync(sku);
        return (site, channel, sku);
    }

    private Task<Volo.Abp.Application.Dtos.PagedResultDto<ShopGoodsCollectPageResponseDto>> PageAsync(string site, string channel) =>
        _service.ShopGoodsCollectPageAsync(new ShopGoodsCollectPageRequestDto { SiteCode = site, ChannelCode = channel, PageIndex = 1, PageSize = 10 });

    [Fact]
    public async Task Add_page_check_and_delete_my_favourites()
    {
        var (site, channel, sku) = await GoodsAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());

        Assert.True((await _service.ShopGoodsCollectAsync(sku.Id)).Result);
        // Collecting the same SKU a second time still reports success, but the single page item
        // below shows that only one favourite is stored.
        Assert.True((await _service.ShopGoodsCollectAsync(sku.Id)).Result);
        var favourite = Assert.Single((await PageAsync(site, channel)).Items);
        Assert.Equal((sku.Id, "跑鞋", "42码", 299M), (favourite.SkuId, favourite.GoodsName, favourite.SkuName, favourite.Price));
        // The check call returns the favourite's id while the SKU is collected, and a null id
        // after the delete.
        Assert.Equal(favourite.Id, (await _service.CheckShopGoodsCollectAsync(sku.Id)).Id);

        Assert.True((await _service.DeleteShopGoodsCollectAsync(favourite.Id)).Result);
        Assert.Null((await _service.CheckShopGoodsCollectAsync(sku.Id)).Id);
        Assert.Empty((await PageAsync(site, channel)).Items);
    }

    [Fact]
    public async Task Goods_off_sale_another_users_favourite_and_an_unknown_channel_are_refused()
    {
        var (_, _, offSale) = await GoodsAsync(status: 2);
        var (site, channel, sku) = await GoodsAsync();
        Guid theirs;
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // Goods seeded with status 2, and an SKU id that matches no row, both make collecting
            // return false instead of throwing.
            Assert.False((await _service.ShopGoodsCollectAsync(offSale.Id)).Result);
            Assert.False((await _service.ShopGoodsCollectAsync(Guid.NewGuid())).Result);
            await _service.ShopGoodsCollectAsync(sku.Id);
            theirs = (await PageAsync(site, channel)).Items.Single().Id;
            // An unknown channel code gives an empty page, not an error.
            Assert.Empty((await PageAsync(site, "no-such-channel")).Items);
        }

        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // A second user cannot delete the first user's favourite, and the check is per user,
            // so it finds nothing for the same SKU.
            Assert.False((await _service.DeleteShopGoodsCollectAsync(theirs)).Result);
            Assert.Null((await _service.CheckShopGoodsCollectAsync(sku.Id)).Id);
        }
    }
}
