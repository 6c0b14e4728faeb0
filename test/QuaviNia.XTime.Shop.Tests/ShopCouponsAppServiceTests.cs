/*
 * Tests the shopper coupon service. CouponAsync creates each coupon under a short-lived admin
 * sign-in, and a separately signed-in shopper then claims, lists and matches coupons to SKUs.
 * SetUpAsync builds one goods with two SKUs and three coupons: one for all goods, one for the
 * first SKU only, and one for everything except the first SKU; two tests reuse this setup. The
 * tests fix how SKU scope decides which coupons apply, how claim limits and the remainder move
 * with claims, how a user's claims split by use state, and how SKUs in a promotion drop out of
 * coupon use.
 */
using QuaviNia.XTime.Shop.Application;
using QuaviNia.XTime.Shop.Coupon;
using QuaviNia.XTime.Shop.Coupon.Dto.Admin;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The shopper's coupons. Coupons are not kept apart by site, so each test looks only at its own.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopCouponsAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopCouponsAppService _service;

    public ShopCouponsAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopCouponsAppService>();
    }

    /// <summary>Creates the coupon as an admin; its id.</summary>
    private async Task<Guid> CouponAsync(CreateShopCouponsRequestDto request)
    {
        // The admin sign-in is disposed on return, so it covers only the create call.
        using var _ = _fixture.SignIn(Guid.NewGuid());
        await _fixture.Get<IShopCouponsAdminAppService>().CreateShopCouponsAsync(request);
        // The id is read back from the stored Coupons by name, which carries the site code; Single
        // fails if the name matches no row or several.
        return (await _fixture.ListAsync<Coupons>(x => x.Name == request.Name)).Single().Id;
    }

    /// <summary>A goods with a 1kg and a 2kg SKU, and coupons for all goods, for 1kg only and for all but 1kg.</summary>
    private async Task<(GoodsSeed Seed, Guid GoodsId, Guid Sku1, Guid Sku2, Guid All, Guid Only1, Guid But1)> SetUpAsync()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 5)));
        var (sku1, sku2) = (goods.SkuInfoDtos[0].SkuId, goods.SkuInfoDtos[1].SkuId);
        var all = await CouponAsync(ShopCouponsAdminAppServiceTests.Coupon(seed.Site, "全场-" + seed.Site, ShopGoodsCouponsType.All, 10));
        var only1 = await CouponAsync(ShopCouponsAdminAppServiceTests.Coupon(seed.Site, "指定-" + seed.Site, ShopGoodsCouponsType.Specified, 10, sku1));
        // NotAvailable with sku1 makes this coupon apply to every SKU except sku1.
        var but1 = await CouponAsync(ShopCouponsAdminAppServiceTests.Coupon(seed.Site, "除外-" + seed.Site, ShopGoodsCouponsType.NotAvailable, 10, sku1));
        return (seed, goods.GoodsId, sku1, sku2, all, only1, but1);
    }

    [Fact]
    public async Task Coupons_a_goods_qualifies_for_with_my_claim_state()
    {
        var (seed, goodsId, _, sku2, all, only1, but1) = await SetUpAsync();
        // butBoth excludes both SKUs of the goods; sku1 is taken from but1's only link because the
        // deconstruction discarded it.
        var butBoth = await CouponAsync(ShopCouponsAdminAppServiceTests.Coupon(seed.Site, "全除外-" + seed.Site, ShopGoodsCouponsType.NotAvailable, 10, sku2, (await _fixture.ListAsync<CouponsGoods>(x => x.CouponsId == but1)).Single().SkuId));
        var limited = ShopCouponsAdminAppServiceTests.Coupon(seed.Site, "限领-" + seed.Site, ShopGoodsCouponsType.All, 10);
        // LimitAll with a count of 1 allows a single claim.
        limited.ReceiveLimit = new ReceiveLimitDto { Type = LimitPurchaseType.LimitAll, LimitCount = 1 };
        var limitedId = await CouponAsync(limited);
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // The new shopper uses up that one allowed claim.
        await _service.ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = limitedId });

        var mine = new[] { all, only1, but1, butBoth, limitedId };
        var listed = (await _service.GetShopCouponsByGoodsSkuAsync(new GetShopCouponsByGoodsSkuRequestDto { GoodsId = goodsId })).Where(x => mine.Contains(x.Id)).ToList();

        // butBoth is missing because it excludes every SKU of the goods; but1 stays listed because
        // sku2 is still open to it.
        Assert.Equal(new[] { all, only1, but1, limitedId }.Order(), listed.Select(x => x.Id).Order());
        var claimed = listed.Single(x => x.Id == limitedId);
        // Once the only allowed claim is used, IsReceive is false and ReceiveCount is 1, while the
        // unclaimed all-goods coupon still shows IsReceive as true.
        Assert.Equal((false, 1), (claimed.IsReceive, claimed.ReceiveCount));
        Assert.True(listed.Single(x => x.Id == all).IsReceive);
        // A goods id that does not exist raises not-found.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _service.GetShopCouponsByGoodsSkuAsync(new GetShopCouponsByGoodsSkuRequestDto { GoodsId = Guid.NewGuid() }));
    }

    [Fact]
    public async Task Claim_a_coupon_within_its_limit_per_period_using_up_its_remainder()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var request = ShopCouponsAdminAppServiceTests.Coupon(seed.Site, "日限-" + seed.Site, ShopGoodsCouponsType.All, 10);
        // LimitDay with a count of 2 allows two claims within the day.
        request.ReceiveLimit = new ReceiveLimitDto { Type = LimitPurchaseType.LimitDay, LimitCount = 2 };
        var id = await CouponAsync(request);
        var me = Guid.NewGuid();
        using var _ = _fixture.SignIn(me);

        await _service.ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = id });
        await _service.ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = id });
        // The third claim on the same day is rejected as a bad parameter.
        await Assert.ThrowsAsync<ParameterValueErrorException>(() => _service.ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = id }));

        // Each successful claim takes one from the release of 10, leaving 10 − 2 = 8; the rejected
        // claim takes nothing.
        Assert.Equal(8, (await _fixture.ListAsync<Coupons>(x => x.Id == id)).Single().RemainderCount);
        var claims = await _fixture.ListAsync<UserCoupons>(x => x.UserId == me);
        Assert.Equal(2, claims.Count);
        // DueDayCount with a ValidityCount of 7 gives each claim a window of exactly 7 whole days.
        Assert.All(claims, x => Assert.Equal(7, (x.ValidityEndTime - x.ValidityStartTime).Days));
        // A coupon id that does not exist raises not-found.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _service.ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = Guid.NewGuid() }));
    }

    [Fact]
    public async Task My_coupons_by_use_type()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var me = Guid.NewGuid();
        // Claims are inserted straight into storage with a random CouponsId, so no coupon row
        // backs them; the filters below work only from IsUsed and each claim's own validity
        // window.
        UserCoupons Claim(string name, int startDays, int endDays, bool used) => new()
        {
            SiteCode = seed.Site, UserId = me, CouponsId = Guid.NewGuid(), Name = name, IsUsed = used,
            ValidityStartTime = DateTime.Now.AddDays(startDays), ValidityEndTime = DateTime.Now.AddDays(endDays), CreateTime = DateTime.Now
        };
        // The first claim is unused and valid now, the second is used, and the third is unused but
        // its window ended a day ago.
        await _fixture.InsertAsync(Claim("可用", -1, 1, false), Claim("已用", -1, 1, true), Claim("过期", -3, -1, false));
        using var _ = _fixture.SignIn(me);
        async Task<string[]> NamesAsync(CouponUseType? type) => (await _service.GetUserShopCouponsAsync(new GetUserShopCouponsRequestDto { SiteCode = seed.Site, CouponUseType = type, PageIndex = 1, PageSize = 10 })).Items.Select(x => x.Name).Order().ToArray();

        Assert.Equal(new[] { "可用" }, await NamesAsync(CouponUseType.Usable));
        Assert.Equal(new[] { "已用" }, await NamesAsync(CouponUseType.Used));
        // Invalid picks the unused claim whose window has passed; Usable needs both unused and
        // within the window.
        Assert.Equal(new[] { "过期" }, await NamesAsync(CouponUseType.Invalid));
        // With no filter, all three claims are returned.
        Assert.Equal(3, (await NamesAsync(null)).Length);
        // A site code unknown to the service raises not-found.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _service.GetUserShopCouponsAsync(new GetUserShopCouponsRequestDto { SiteCode = "nope", PageIndex = 1, PageSize = 10 }));
    }

    [Fact]
    public async Task Coupons_usable_for_the_chosen_skus_leave_out_skus_of_promotions_that_bar_coupons()
    {
        var (seed, goodsId, sku1, sku2, all, only1, but1) = await SetUpAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Each coupon is claimed once so that all three count among the user's coupons.
        foreach (var id in new[] { all, only1, but1 })
        {
            await _service.ShopCouponsReceiveAsync(new ShopCouponsReceiveRequestDto { Id = id });
        }
        var request = new GetUserCanUseShopCouponsRequestDto { SiteCode = seed.Site, SkuIds = new() { sku1, sku2 } };
        async Task<Dictionary<Guid, List<Guid>>> UsableAsync() => (await _service.GetUserCanUseShopCouponsAsync(request)).ToDictionary(x => x.CouponsId, x => x.SkuIds);

        var usable = await UsableAsync();
        // The all-goods coupon covers both SKUs, only1 covers just sku1, and but1 covers just
        // sku2.
        Assert.Equal((3, 2), (usable.Count, usable[all].Count));
        Assert.Equal((sku1, sku2), (Assert.Single(usable[only1]), Assert.Single(usable[but1])));

        // A partial flash sale that includes sku1.
        await seed.PromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.Partial, null, null, (goodsId, sku1, 10));
        usable = await UsableAsync();
        // only1 drops out because its only SKU is now in the promotion; but1 is unaffected because
        // it already covered only sku2.
        Assert.Equal(new[] { all, but1 }.Order(), usable.Keys.Order());
        // The all-goods coupon now applies only to sku2.
        Assert.Equal(sku2, Assert.Single(usable[all]));
        // An empty SKU list is rejected as a bad parameter.
        await Assert.ThrowsAsync<ParameterValueErrorException>(() => _service.GetUserCanUseShopCouponsAsync(new GetUserCanUseShopCouponsRequestDto { SiteCode = seed.Site, SkuIds = new() }));
    }
}
