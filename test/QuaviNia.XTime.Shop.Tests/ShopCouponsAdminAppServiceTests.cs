/*
 * Tests the admin coupon service against the shared shop fixture. Each test seeds goods through
 * GoodsSeed, signs in as a fresh user, creates coupons from the Coupon template and reads them
 * back through the paged search. Update rebuilds a request from the create request, so between
 * calls only the release count, scope type and SKUs change. The tests fix how the release,
 * remainder and received counts move, which SKU links survive an update or a delete, and which
 * inputs raise ParameterValueErrorException and which raise DataNotExistsErrorException.
 */
using QuaviNia.XTime.Shop.Application;
using QuaviNia.XTime.Shop.Coupon;
using QuaviNia.XTime.Shop.Coupon.Dto.Admin;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The admin's coupons; each test finds its own by a name of its own.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopCouponsAdminAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopCouponsAdminAppService _service;

    public ShopCouponsAdminAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopCouponsAdminAppService>();
    }

    /// <summary>A published coupon, claimable from yesterday for ten days, valid seven days from a claim.</summary>
    public static CreateShopCouponsRequestDto Coupon(string site, string name, ShopGoodsCouponsType type, int releaseCount, params Guid[] skuIds) => new()
    {
        SiteCode = site, Name = name, CouponsType = 1, CouponsParam = 5M, CouponsCondition = 50M, ReleaseStartTime = DateTime.Now.AddDays(-1),
        ReleaseEndTime = DateTime.Now.AddDays(10), ValidityType = ValidityType.DueDayCount, ValidityCount = 7, ValidityTime = DateTime.Now.AddDays(10),
        ShopGoodsCouponsType = type, ReleaseCount = releaseCount, Status = ShopCouponsStatus.Published, ShopGoodsSkuId = skuIds.ToList()
    };

    /// <summary>
    /// Searches on the coupon's own name and takes the first page of ten; Assert.Single fails the
    /// test if zero or several coupons match.
    /// </summary>
    private async Task<GetShopCouponsPageResponseDto> FindAsync(string site, string name) =>
        Assert.Single((await _service.GetShopCouponsPageAsync(new GetShopCouponsPageRequestDto { SiteCode = site, Keyword = name, PageIndex = 1, PageSize = 10 })).Items);

    /// <summary>
    /// Name and release window come from the create request, so an update changes only the values
    /// passed in; unlike Coupon, this request leaves CouponsCondition and ValidityTime unset.
    /// </summary>
    private static UpdateShopCouponsRequestDto Update(CreateShopCouponsRequestDto created, int releaseCount, ShopGoodsCouponsType type, params Guid[] skuIds) => new()
    {
        Name = created.Name, CouponsType = 1, CouponsParam = 5M, ReleaseStartTime = created.ReleaseStartTime, ReleaseEndTime = created.ReleaseEndTime,
        ValidityType = ValidityType.DueDayCount, ValidityCount = 7, ShopGoodsCouponsType = type, ReleaseCount = releaseCount,
        Status = ShopCouponsStatus.Published, ShopGoodsSkuId = skuIds.ToList()
    };

    [Fact]
    public async Task Create_page_and_get_coupons_for_all_goods_and_for_chosen_skus()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5)));
        var (all, chosen) = ("全场-" + seed.Site, "指定-" + seed.Site);
        // The sign-in lasts until the end of the test because the scope is disposed only then.
        using var _ = _fixture.SignIn(Guid.NewGuid());

        // An all-goods coupon needs no SKUs, and its success is reported through Result.
        Assert.True((await _service.CreateShopCouponsAsync(Coupon(seed.Site, all, ShopGoodsCouponsType.AllGoods, 10))).Result);
        // The second SKU id belongs to no goods, yet the create still succeeds; the detail read
        // further down lists only the real SKU.
        Assert.True((await _service.CreateShopCouponsAsync(Coupon(seed.Site, chosen, ShopGoodsCouponsType.Specified, 5, goods.SkuInfoDtos[0].SkuId, Guid.NewGuid()))).Result);
        // A specified-goods coupon with an empty SKU list is rejected as a bad parameter.
        await Assert.ThrowsAsync<ParameterValueErrorException>(() => _service.CreateShopCouponsAsync(Coupon(seed.Site, "无商品", ShopGoodsCouponsType.Specified, 5)));
        // An unknown site code raises not-found instead of returning an empty page.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _service.GetShopCouponsPageAsync(new GetShopCouponsPageRequestDto { SiteCode = "nope", PageIndex = 1, PageSize = 10 }));

        var page = await FindAsync(seed.Site, all);
        // A new coupon starts with all 10 of its release left and none claimed.
        Assert.Equal((10, 10, 0), (page.ReleaseCount, page.RemainderCount, page.ReceivedCount));
        // An all-goods coupon has no goods list in its detail.
        Assert.Null((await _service.GetShopCouponsAsync(page.Id)).ShopGoodsInfo);
        var listed = Assert.Single((await _service.GetShopCouponsAsync((await FindAsync(seed.Site, chosen)).Id)).ShopGoodsInfo);
        // The listed entry carries the goods name and the SKU's price of 10 from the seed.
        Assert.Equal(("苹果", goods.SkuInfoDtos[0].SkuId, 10M), (listed.GoodsName, listed.SkuId, listed.Price));
    }

    [Fact]
    public async Task Update_keeps_the_release_count_at_least_what_is_left_plus_what_is_claimed_and_relinks_skus()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 5)));
        var (sku1, sku2) = (goods.SkuInfoDtos[0].SkuId, goods.SkuInfoDtos[1].SkuId);
        // Release of 5, scoped to sku1 only.
        var request = Coupon(seed.Site, "更新-" + seed.Site, ShopGoodsCouponsType.Specified, 5, sku1);
        Guid id;
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            await _service.CreateShopCouponsAsync(request);
            id = (await FindAsync(seed.Site, request.Name)).Id;
        }
        // The claim is made under another user so that it counts once as received before the
        // updates run.
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // This claim brings the remainder to 4 and the received count to 1, so any new release
            // count must be at least 4 + 1 = 5.
            await _fixture.Get<IShopCouponsAppService>().ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = id });
        }

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // A release of 4 is below 5 and is rejected even though sku2 is a real SKU.
        await Assert.ThrowsAsync<ParameterValueErrorException>(() => _service.UpdateShopCouponsAsync(id, Update(request, 4, ShopGoodsCouponsType.Specified, sku2)));
        // A specified coupon updated with no SKUs fails as not-found, while create reports the
        // same case as a bad parameter.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _service.UpdateShopCouponsAsync(id, Update(request, 5, ShopGoodsCouponsType.Specified)));
        await _service.UpdateShopCouponsAsync(id, Update(request, 5, ShopGoodsCouponsType.Specified, sku2));
        var kept = await FindAsync(seed.Site, request.Name);
        // Keeping the release at 5 leaves the remainder at 4 and the received count at 1.
        Assert.Equal((5, 4, 1), (kept.ReleaseCount, kept.RemainderCount, kept.ReceivedCount));
        await _service.UpdateShopCouponsAsync(id, Update(request, 8, ShopGoodsCouponsType.NotAvailable, sku2));
        // Raising the release to 8 recomputes the remainder as 8 − 1 claimed = 7.
        Assert.Equal(7, (await FindAsync(seed.Site, request.Name)).RemainderCount);
        // The sku1 link made at creation was replaced rather than added to, so only the sku2 link
        // is left, and the switch to NotAvailable keeps it.
        Assert.Equal(sku2, Assert.Single(await _fixture.ListAsync<CouponsGoods>(x => x.CouponsId == id)).SkuId);
    }

    [Fact]
    public async Task An_unpublished_coupon_cannot_be_claimed_and_a_deleted_one_is_gone_with_its_skus()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5)));
        var request = Coupon(seed.Site, "停发-" + seed.Site, ShopGoodsCouponsType.Specified, 5, goods.SkuInfoDtos[0].SkuId);
        using var _ = _fixture.SignIn(Guid.NewGuid());
        await _service.CreateShopCouponsAsync(request);
        var id = (await FindAsync(seed.Site, request.Name)).Id;

        // Status 0 takes the coupon out of the published state.
        await _service.UpdateShopCouponsStatusAsync(id, new UpdateShopCouponsStatusRequestDto { Status = 0 });
        // Claiming an unpublished coupon through the shopper service is reported as not-found.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _fixture.Get<IShopCouponsAppService>().ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = id }));

        await _service.DeleteShopCouponsAsync(id);
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _service.GetShopCouponsAsync(id));
        // Deleting the coupon also removes its CouponsGoods rows.
        Assert.Empty(await _fixture.ListAsync<CouponsGoods>(x => x.CouponsId == id));
    }
}
