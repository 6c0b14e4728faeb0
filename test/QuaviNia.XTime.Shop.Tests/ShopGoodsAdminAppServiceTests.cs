/*
 * Exercises the goods admin service against the fixture's database. Each test makes its own
 * GoodsSeed, calls the service, then reads the stored rows back through the fixture, each read in
 * a unit of work of its own, to check what was written. Queries filter by the seed's site, channel
 * or the created ids, so tests sharing the collection's single database do not see each other's
 * goods. Calls the service guards are made inside a SignIn scope with a random user id, and that
 * scope ends with the test.
 */
using Newtonsoft.Json.Linq;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using Volo.Abp.Authorization;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Joins the collection so the fixture, and with it the application and database, is built once and
/// shared by every test class in it.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopGoodsAdminAppServiceTests
{
    private readonly ShopFixture _fixture;
    /// <summary>
    /// Resolved from the application's container so that its interceptors, such as the
    /// authorization check tested below, run on each call.
    /// </summary>
    private readonly IShopGoodsAdminAppService _service;

    public ShopGoodsAdminAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopGoodsAdminAppService>();
    }

    /// <summary>
    /// Reads one SKU fresh from the database, so the assertions see what was saved and not an
    /// object the service still holds.
    /// </summary>
    private async Task<GoodsSKU> SkuAsync(Guid skuId) => (await _fixture.ListAsync<GoodsSKU>(x => x.Id == skuId)).Single();

    [Fact]
    public async Task Create_goods_with_skus_tags_categories_and_config()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        // One SKU at price 10 with stock 5; the request's remaining fields come from the seed, and
        // the assertions below read them back from the stored rows.
        var result = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5)));

        Assert.True(result.Result);
        var sku = Assert.Single(result.SkuInfoDtos);
        Assert.Equal((seed.SupplierId, 10M, 5), (sku.SupplierId, sku.SkuPrice, sku.SkuStock));
        var goods = (await _fixture.ListAsync<Goods.Goods>(x => x.Id == result.GoodsId)).Single();
        Assert.Equal(("a.jpg,b.jpg", seed.ChannelId), (goods.Thumb, goods.ChannelId));
        // The card prices are stored as a JSON array in a single column, so the test parses it to
        // reach the first entry's icon.
        Assert.Equal("gold.png", JArray.Parse(goods.EquityCardPrice)[0]["ICO"]!.Value<string>());
        Assert.Equal(seed.Tag, Assert.Single(await _fixture.ListAsync<GoodsTags>(x => x.GoodsId == goods.Id)).TagName);
        Assert.Equal(seed.CategoryA, Assert.Single(await _fixture.ListAsync<GoodsCategories>(x => x.GoodsId == goods.Id)).CategoryId);
        var config = JObject.Parse(Assert.Single(await _fixture.ListAsync<GoodsInfo>(x => x.GoodsId == goods.Id)).Config);
        // The distribution and purchase-limit settings are stored together as one JSON document in
        // the goods info row. Here they read back as level-one percent 0, level-two percent 10 and
        // a limit of 3 purchases.
        Assert.Equal((0M, 10M, 3), (config["Distribution"]!["PercentLv1"]!.Value<decimal>(), config["Distribution"]!["PercentLv2"]!.Value<decimal>(), config["LimitsPurchases"]!["LimitCount"]!.Value<int>()));
    }

    [Fact]
    public async Task Create_refuses_an_unknown_supplier_and_a_second_goods_of_a_mall_item_and_defaults_the_sku_and_status()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var unknownSupplier = seed.Request("无供应商");
        // A supplier id that no row has, so the create must fail and leave no goods row behind for
        // this name and site.
        unknownSupplier.GoodsBasicInfo.SupplierId = Guid.NewGuid();
        Assert.False((await seed.CreateAsync(unknownSupplier)).Result);
        Assert.Empty(await _fixture.ListAsync<Goods.Goods>(x => x.Name == "无供应商" && x.SiteCode == seed.Site));
        // Without SKUs the default SKU takes the first picture; with none the create fails after the goods row and writes nothing.
        var noPicture = seed.Request("无图");
        (noPicture.GoodsSkus, noPicture.GoodsBasicInfo.Thumbs) = (null, new());
        // With no SKUs and no pictures, no default SKU can be built. The check that follows shows
        // the goods row is not kept either.
        Assert.False((await seed.CreateAsync(noPicture)).Result);
        Assert.Empty(await _fixture.ListAsync<Goods.Goods>(x => x.Name == "无图" && x.SiteCode == seed.Site));

        var mall = seed.Request("商城商品");
        mall.GoodsSkus = null;
        // The mall item id is made unique per site, so the second create below collides only with
        // this test's first.
        mall.GoodsBasicInfo.LMItemId = "lm-" + seed.Site;
        mall.GoodsBasicInfo.OpeningTimeType = GoodsOpeningTimeType.指定时间开售;
        var created = await seed.CreateAsync(mall);
        // Creating the same request again is refused because a goods already holds this mall item
        // id.
        Assert.False((await seed.CreateAsync(mall)).Result);

        var defaultSku = Assert.Single(created.SkuInfoDtos);
        // When no SKUs are sent, the service creates one default SKU with these names and a stock
        // of 5.
        Assert.Equal(("规格", "属性", 5), (defaultSku.SkuName, defaultSku.Specifications, defaultSku.SkuStock));
        Assert.Equal(GoodsStatus.仓库中, (await _fixture.ListAsync<Goods.Goods>(x => x.Id == created.GoodsId)).Single().Status);
        // The goods and its default SKU both read 仓库中 here, which the test ties to the 指定时间开售
        // opening type set above.
        Assert.Equal(GoodsStatus.仓库中, (await SkuAsync(defaultSku.SkuId)).Status);
    }

    /// <summary>
    /// Builds an update from a fresh request renamed 红苹果. The categories passed in replace the
    /// whole list, the tags are emptied, and the given SKUs and delete list are used as they come
    /// (either may be null).
    /// </summary>
    private GoodsUpdateRequestDto Update(GoodsSeed seed, List<Guid> categories, List<GoodsSkuCreateUpdateDto> skus, List<Guid> delete)
    {
        var request = seed.Request("红苹果");
        request.GoodsBasicInfo.CategoryIds = categories;
        request.GoodsBasicInfo.TagNames = new();
        return new GoodsUpdateRequestDto
        {
            GoodsBasicInfo = request.GoodsBasicInfo, GoodsSkus = skus, DeleteSkuId = delete, StockAndPurchaseLimits = request.StockAndPurchaseLimits,
            DistributionConfig = request.DistributionConfig, DeliveryConfigs = request.DeliveryConfigs, GoodsInfoIntroduce = "<p>更甜</p>"
        };
    }

    [Fact]
    public async Task Edit_goods_changes_adds_and_deletes_skus_and_keeps_the_categories_still_chosen()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var request = seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("5kg", 40M, 1));
        request.GoodsBasicInfo.CategoryIds.Add(seed.CategoryB);
        var created = await seed.CreateAsync(request);
        // The order of the returned SKUs follows the request here: the 1kg entry is kept and
        // edited, and the 5kg entry is deleted.
        var (kept, dropped) = (created.SkuInfoDtos[0].SkuId, created.SkuInfoDtos[1].SkuId);
        var changed = GoodsSeed.Sku("1kg", 11M, 7);
        // Setting the id turns this entry into an edit of the stored 1kg SKU; entries without an
        // id, like the 2kg one below, are added as new SKUs.
        changed.SkuId = kept;

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Categories go from A and B to B and C, so B must survive, A must go and C must be added.
        var result = await _service.UpdateGoodsAsync(created.GoodsId, Update(seed, new() { seed.CategoryB, seed.CategoryC }, new() { changed, GoodsSeed.Sku("2kg", 20M, 3) }, new() { dropped }));

        Assert.True(result.Result);
        Assert.Equal(new[] { "1kg", "2kg" }, result.SkuInfoDtos.Select(x => x.SkuName).Order());
        Assert.Equal(new[] { "1kg", "2kg" }, (await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == created.GoodsId)).Select(x => x.Name).Order());
        Assert.Equal((11M, 7), ((await SkuAsync(kept)).Price, (await SkuAsync(kept)).Stock));
        Assert.Equal(new[] { seed.CategoryB, seed.CategoryC }.Order(), (await _fixture.ListAsync<GoodsCategories>(x => x.GoodsId == created.GoodsId)).Select(x => x.CategoryId).Order());
        // Empty because Update sends an empty tag list, which clears the tag the create added.
        Assert.Empty(await _fixture.ListAsync<GoodsTags>(x => x.GoodsId == created.GoodsId));
    }

    [Fact]
    public async Task Edit_is_refused_for_an_unknown_goods_a_goods_in_a_running_promotion_and_new_skus_of_a_mall_goods()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var inPromotion = await seed.CreateAsync(seed.Request("活动商品", GoodsSeed.Sku("1kg", 10M, 5)));
        // Puts the goods' only SKU into a flash sale with a quantity of 10. The two times are
        // passed as null, and the test below relies on the sale still running.
        await seed.PromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.ShopGoodsPart, null, null, (inPromotion.GoodsId, inPromotion.SkuInfoDtos[0].SkuId, 10));
        var mallRequest = seed.Request("商城商品", GoodsSeed.Sku("1kg", 10M, 5));
        mallRequest.GoodsBasicInfo.LMItemId = "lm-" + seed.Site;
        var mall = await seed.CreateAsync(mallRequest);

        using var _ = _fixture.SignIn(Guid.NewGuid());
        var update = Update(seed, new(), new() { GoodsSeed.Sku("2kg", 20M, 3) }, new());
        // Three refusals: an id with no goods, a goods whose SKU is in the running sale, and a
        // mall goods to which the update would add a new SKU.
        Assert.False((await _service.UpdateGoodsAsync(Guid.NewGuid(), update)).Result);
        Assert.False((await _service.UpdateGoodsAsync(inPromotion.GoodsId, update)).Result);
        Assert.False((await _service.UpdateGoodsAsync(mall.GoodsId, update)).Result);
        // Still one SKU, so the refused 2kg SKU was not added to the mall goods.
        Assert.Single(await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == mall.GoodsId));
    }

    [Fact]
    public async Task A_mall_goods_edits_its_skus_without_a_delete_list_and_a_failed_edit_writes_nothing()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var mallRequest = seed.Request("商城商品", GoodsSeed.Sku("1kg", 10M, 5));
        mallRequest.GoodsBasicInfo.LMItemId = "lm-" + seed.Site;
        var mall = await seed.CreateAsync(mallRequest);
        var plain = await seed.CreateAsync(seed.Request("梨", GoodsSeed.Sku("1kg", 10M, 5)));
        var changed = GoodsSeed.Sku("1kg", 12M, 5);
        changed.SkuId = mall.SkuInfoDtos[0].SkuId;

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // A mall goods may change its existing SKU's price even with a null delete list; the price
        // goes from 10 to 12.
        Assert.True((await _service.UpdateGoodsAsync(mall.GoodsId, Update(seed, new(), new() { changed }, null))).Result);
        Assert.Equal(12M, (await SkuAsync(changed.SkuId.Value)).Price);
        // Null categories and no SKUs make the edit fail. The name stays 梨 rather than 红苹果, so
        // nothing of the failed edit was saved.
        Assert.False((await _service.UpdateGoodsAsync(plain.GoodsId, Update(seed, null, new(), new()))).Result);
        Assert.Equal("梨", (await _fixture.ListAsync<Goods.Goods>(x => x.Id == plain.GoodsId)).Single().Name);
    }

    [Fact]
    public async Task Adjust_sku_stock_and_toggle_recommended_only_for_a_signed_in_admin()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var created = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5)));
        var skuId = created.SkuInfoDtos[0].SkuId;
        GoodsStockAdjustmentRequestDto Adjust(GoodsStockAdjustmentType type, int count) => new() { Type = type, SkuStockAdjustments = new() { new SkuStockAdjustmentDto { SkuId = skuId, AdjustmentCount = count } } };

        // Nobody is signed in yet, so the authorization interceptor refuses the call before any
        // stock changes.
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.StockAdjustmentAsync(created.GoodsId, Adjust(GoodsStockAdjustmentType.Restock, 3)));
        using var _ = _fixture.SignIn(Guid.NewGuid());
        await _service.StockAdjustmentAsync(created.GoodsId, Adjust(GoodsStockAdjustmentType.Restock, 3));
        await _service.StockAdjustmentAsync(created.GoodsId, Adjust((GoodsStockAdjustmentType)9, 100));
        await _service.StockAdjustmentAsync(created.GoodsId, Adjust(GoodsStockAdjustmentType.Payment, -20));
        // Worked through: stock 5 plus the restock of 3 gives 8. The adjustment with undefined
        // type 9 and the Payment of -20 leave it at 8.
        Assert.Equal(8, (await SkuAsync(skuId)).Stock);

        await _service.UpdateIsRecommendGoodsAsync(created.GoodsId, new GoodsIsRecommendRequestDto { IsRecommend = true });
        Assert.True((await _fixture.ListAsync<Goods.Goods>(x => x.Id == created.GoodsId)).Single().IsRecommend);
    }

    [Fact]
    public async Task Page_gift_goods_of_a_known_channel()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        foreach (var name in new[] { "礼1", "礼2", "礼3" })
        {
            var gift = seed.Request(name);
            gift.GoodsBasicInfo.IsGift = true;
            await seed.CreateAsync(gift);
        }
        await seed.CreateAsync(seed.Request("非赠品"));

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Three gifts and one non-gift in this channel; with a page size of 2 the first page holds
        // 2 items while the total counts all 3 gifts.
        var page = await _service.GetGiftPage(new GoodsGiftPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, PageIndex = 1, PageSize = 2 });
        Assert.Equal((3L, 2), (page.TotalCount, page.Items.Count));
        // An unknown channel code yields a total of 0.
        Assert.Equal(0, (await _service.GetGiftPage(new GoodsGiftPageRequestDto { SiteCode = seed.Site, ChannelCode = "nope", PageIndex = 1, PageSize = 2 })).TotalCount);
    }

    [Fact]
    public async Task Page_goods_with_sku_specs_marking_skus_already_in_a_promotion_of_the_period()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        // The fourth argument of Sku differs per SKU here (1 and 2); the public tests read these
        // SKUs' card prices.
        var created = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5, 1), GoodsSeed.Sku("2kg", 20M, 3, 2)));
        var inPromotion = created.SkuInfoDtos.Single(x => x.SkuName == "1kg").SkuId;
        await seed.PromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.ShopGoodsPart, null, null, (created.GoodsId, inPromotion, 10));
        var request = new GoodsPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, PageIndex = 1, PageSize = 10 };

        // Each spec is an anonymous object: read its SKUId and MarketingType.
        async Task<Dictionary<Guid, int>> MarkedAsync() => Assert.Single((await _service.GetListByPageAsync(request)).Items).Specification
            .Select(x => (object)x).ToDictionary(x => (Guid)x.GetType().GetProperty("SKUId")!.GetValue(x)!, x => (int)x.GetType().GetProperty("MarketingType")!.GetValue(x)!);

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Without a period in the request no SKU is marked, so every MarketingType reads 0 even
        // though the 1kg SKU is in a sale.
        Assert.All((await MarkedAsync()).Values, x => Assert.Equal(0, x));
        (request.MarketingStartTime, request.MarketingEndTime) = (DateTime.Now, DateTime.Now.AddDays(3));
        var marked = await MarkedAsync();
        Assert.Equal((2, 1), (marked.Count, marked[inPromotion]));
        // The 2kg SKU is in no promotion and stays at 0.
        Assert.Equal(0, marked.Single(x => x.Key != inPromotion).Value);
    }

    [Fact]
    public async Task Page_released_skus_by_keyword()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 3)));
        var stored = seed.Request("仓库苹果", GoodsSeed.Sku("2kg", 20M, 3));
        stored.GoodsBasicInfo.Status = GoodsStatus.仓库中;
        // A second goods with a 2kg SKU that is left in the warehouse, so its SKU must be kept out
        // of the released list.
        await seed.CreateAsync(stored);

        using var _ = _fixture.SignIn(Guid.NewGuid());
        var page = await _service.GetGoodsSkuPageResultAsync(new GoodsSkuPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, Keyword = "2kg", PageIndex = 1, PageSize = 10 });
        // Only the released goods' 2kg SKU matches the keyword, so exactly one row comes back.
        var sku = Assert.Single(page.Items);
        Assert.Equal(("2kg", "苹果"), (sku.Name, sku.GoodsInfo.Name));
        // The goods' stored picture string "a.jpg,b.jpg" comes back split into a list.
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, sku.GoodsInfo.Thumbs);
    }
}
