/*
 * Exercises the shopper-facing goods service: SKU listings, goods details, reviews and the
 * promotion lookups by SKU, goods or promotion row. Each test builds a goods on sale through
 * GoodsAsync, then adds promotions with GoodsSeed and inserts sales or reviews through the fixture
 * where a number depends on them. Sales are OrderGoods rows tied to a promotion id, and promotion
 * progress and a shopper's purchase count are derived from them. Queries filter by the test's own
 * site, channel, goods or SKU ids so that other tests' data does not change the counts.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Coupon;
using QuaviNia.XTime.Shop.Domain.Shared.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Goods.Public.Dto.Request;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shared;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The shopper's goods. Promotions here list their SKUs, so that they touch no other test; the one of all goods is
/// closed before its test ends.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopGoodsPublicAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopGoodsPublicAppService _service;

    public ShopGoodsPublicAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        // Resolved from the container so interceptors run on its calls; most public calls below
        // are made without signing in.
        _service = fixture.Get<IShopGoodsPublicAppService>();
    }

    /// <summary>A goods on sale with a default 1kg SKU and a 2kg SKU, both with a member-card price.</summary>
    private async Task<(GoodsSeed Seed, GoodsCreateUpdateResponseDto Goods, Guid Sku1, Guid Sku2)> GoodsAsync()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        // The 1kg SKU costs 10 with stock 70, so a promotion of 70 matches its stock. The 2kg SKU
        // costs 20 with stock 3, which puts it first under price-descending order.
        var (first, second) = (GoodsSeed.Sku("1kg", 10M, 70, 1), GoodsSeed.Sku("2kg", 20M, 3, 2));
        first.IsDefaults = true;
        // Both SKUs' card prices point at the seed's card, so the name read back (金卡) comes from
        // that card and not from the request.
        first.EquityCardPrice[0].Id = second.EquityCardPrice[0].Id = seed.CardId;
        var goods = await seed.CreateAsync(seed.Request("苹果", first, second));
        return (seed, goods, goods.SkuInfoDtos.Single(x => x.SkuName == "1kg").SkuId, goods.SkuInfoDtos.Single(x => x.SkuName == "2kg").SkuId);
    }

    /// <summary>
    /// Writes one PendingDelivery order row per count, all for the same user, SKU and promotion.
    /// For example, counts 1 and 2 give two rows totalling 3.
    /// </summary>
    private Task SoldAsync(Guid goodsId, Guid skuId, Guid marketingId, Guid userId, params int[] counts) =>
        _fixture.InsertAsync(counts.Select(count => new OrderGoods { UserId = userId, GoodsId = goodsId, SKUId = skuId, MarketingId = marketingId, Count = count, OrderStatus = OrderStatus.PendingDelivery }).ToArray());

    [Fact]
    public async Task Sku_reviews_page_with_tab_counts_and_anonymous_names_masked()
    {
        var (seed, _, sku, _) = await GoodsAsync();
        // Five reviews by Alice with stars 1 to 5, made one minute apart so that a higher star is
        // newer. Only the 5-star one is anonymous.
        await _fixture.InsertAsync(new[] { 1, 2, 3, 4, 5 }.Select(star => new OrderGoodsReviews
        {
            SiteCode = seed.Site, ChannelCode = seed.Channel, SkuId = sku, Star = star, UserName = "Alice", IsAnonymous = star == 5,
            Images = "r.jpg", Status = GoodsReviewsStatus.Passed, CreateTime = DateTime.Now.AddMinutes(star)
        }).Append(new OrderGoodsReviews { SiteCode = seed.Site, ChannelCode = seed.Channel, SkuId = sku, Star = 5, IsHidden = true, Status = GoodsReviewsStatus.Passed }).ToArray());
        var request = new ShopGoodsSkuReviewsPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, SkuId = sku, ReviewType = ShopGoodsReviewType.Good, PageIndex = 1, PageSize = 10 };

        var page = await _service.ShopGoodsSkuReviewsPageAsync(request);

        // The five visible reviews split into 1 bad, 2 medium and 2 good, and the all-tab count is
        // 5, not 6.
        Assert.Equal((5, 1, 2, 2), (page.AllCount, page.BadCount, page.MediumCount, page.GoodCount));
        // The good tab lists the newer 5-star review first. Being anonymous, its name keeps only
        // the first and last letters with asterisks between, while the 4-star one shows Alice in
        // full.
        Assert.Equal(new[] { "A*****e", "Alice" }, page.ShopGoodsSkuReviews.Items.Select(x => x.UserName));
        request.ChannelCode = "nope";
        // For an unknown channel the page itself is null rather than empty.
        Assert.Null((await _service.ShopGoodsSkuReviewsPageAsync(request)).ShopGoodsSkuReviews);
    }

    [Fact]
    public async Task Shop_sku_list_with_promotion_progress_coupon_scope_and_price_order()
    {
        var (seed, goods, sku1, sku2) = await GoodsAsync();
        var promotion = await seed.PromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.ShopGoodsPart, null, null, (goods.GoodsId, sku1, 70));
        // 30 of the 70 promoted units sold, which gives the progress of 0.3 checked below.
        await SoldAsync(goods.GoodsId, sku1, promotion.Id, Guid.NewGuid(), 30);
        var request = new GoodSkuPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, SortType = GoodsSortType.PriceDesc, PageIndex = 1, PageSize = 10 };

        var page = await _service.PageAsync(request);

        // Price-descending puts the 20 SKU before the 10 SKU.
        Assert.Equal(new[] { sku2, sku1 }, page.Items.Select(x => x.ShopGoodsSkuInfo.SkuId));
        // MarketingInfo is typed loosely, so the test casts it to read the id and progress.
        var listed = (Marketing.MarketingInfo)page.Items[1].MarketingInfo;
        Assert.Equal((promotion.Id, 0.3M), (listed.MarketingId, listed.Progress));
        Assert.Equal("金卡", page.Items[0].ShopGoodsSkuInfo.EquityCardPrice.Single().Name);

        // An ExceptPart coupon that lists the 2kg SKU, so filtering by it should leave only the
        // 1kg SKU.
        var coupon = new Coupons { ShopGoodsCouponsType = ShopGoodsCouponsType.ExceptPart };
        await _fixture.InsertAsync(coupon);
        await _fixture.InsertAsync(new CouponsGoods { CouponsId = coupon.Id, SkuId = sku2 });
        request.CouponsId = coupon.Id;
        Assert.Equal(sku1, Assert.Single((await _service.PageAsync(request)).Items).ShopGoodsSkuInfo.SkuId);
        request.SiteCode = "nope";
        // With a site code that matches nothing, the list is empty.
        Assert.Empty((await _service.PageAsync(request)).Items);
    }

    [Fact]
    public async Task Shop_sku_list_of_a_promotion_type_keeps_every_sku_while_a_promotion_of_all_goods_of_it_runs()
    {
        var (seed, _, sku1, sku2) = await GoodsAsync();
        var request = new GoodSkuPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, MarketingType = ShopMarketingType.OrderComplaint, PageIndex = 1, PageSize = 10 };
        // No OrderComplaint promotion covers these SKUs yet, so the type filter returns nothing.
        Assert.Empty((await _service.PageAsync(request)).Items);

        var all = await seed.PromotionAsync(ShopMarketingType.OrderComplaint, ShopMarketingGoodsJoinType.ShopGoodsAll, null, null);
        try
        {
            // A promotion of all goods of the type brings in both SKUs without any list of them.
            Assert.Equal(new[] { sku1, sku2 }.Order(), (await _service.PageAsync(request)).Items.Select(x => x.ShopGoodsSkuInfo.SkuId).Order());
        }
        finally
        {
            // Closing goes through the admin service, so it is done inside a SignIn scope, and in
            // finally so the promotion is closed even when the assertion fails.
            using var _ = _fixture.SignIn(Guid.NewGuid());
            await _fixture.Get<IShopMarketingAdminAppService>().UpdateMarketingStatusFunctionAsync(all.Id, new ShopMarketingStatusUpdateDto { Status = Status.Close });
        }
    }

    [Fact]
    public async Task Goods_detail_by_id_and_by_sku_code_with_card_prices_skus_and_promotion()
    {
        var (seed, goods, sku1, _) = await GoodsAsync();
        var promotion = await seed.PromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.ShopGoodsPart, null, null, (goods.GoodsId, sku1, 70));

        var detail = await _service.GetAsync(goods.GoodsId, new ShopGoodsDetailRequestDto());
        // The detail by SKU code must match the detail by goods id field for field.
        var byCode = await _service.GetGoodsInfoBySkuCode(goods.SkuInfoDtos.Single(x => x.SkuId == sku1).SkuCode);

        foreach (var dto in new[] { detail, byCode })
        {
            Assert.Equal(("苹果", "<p>好吃</p>", "金卡"), (dto.Name, dto.Info.Content, dto.EquityCardPrice.Single().Name));
            // The SKU list comes back with the 2kg SKU first.
            Assert.Equal(new[] { "2kg", "1kg" }, dto.SKUList.Select(x => x.Name));
            Assert.Equal((promotion.Id, promotion.Title), (Assert.Single(dto.MarketingInfo).MarketingId, dto.MarketingInfo[0].MarketingName));
        }
        // An unknown goods id yields a detail with no name rather than an exception.
        Assert.Null((await _service.GetAsync(Guid.NewGuid(), new ShopGoodsDetailRequestDto())).Name);
        // An unknown promotion id, by contrast, throws.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => _service.GetAsync(goods.GoodsId, new ShopGoodsDetailRequestDto { MarketingId = Guid.NewGuid() }));
    }

    [Fact]
    public async Task Single_sku_goods_info_with_its_card_prices()
    {
        var (_, goods, sku1, _) = await GoodsAsync();

        // Number is 2 here; the assertions check only the goods, the SKU and its card price.
        var info = await _service.GetShopGoodsBySKUAsync(new ShopGoodsBySKURequestDto { Id = sku1, Number = 2 });

        Assert.Equal((goods.GoodsId, "苹果", "1kg"), (info.GoodsInfo.Id, info.GoodsInfo.Name, info.SKUInfo.Name));
        // The 1kg SKU's card price is 9, against a SKU price of 10.
        Assert.Equal((9M, "金卡"), (info.SKUInfo.EquityCardPrice.Single().Price, info.SKUInfo.EquityCardPrice.Single().Name));
        // An unknown SKU id gives null goods info rather than throwing.
        Assert.Null((await _service.GetShopGoodsBySKUAsync(new ShopGoodsBySKURequestDto { Id = Guid.NewGuid() })).GoodsInfo);
    }

    [Fact]
    public async Task Multi_sku_goods_info_in_the_callers_order_with_my_purchases_under_a_limited_promotion()
    {
        var (seed, goods, sku1, sku2) = await GoodsAsync();
        var promotion = await seed.PromotionAsync(ShopMarketingType.LimitedTimePurchase, ShopMarketingGoodsJoinType.ShopGoodsPart, null, null, (goods.GoodsId, sku1, 70));
        var me = Guid.NewGuid();
        // My two orders of 1 and 2 give a BuyCount of 3; another user's order of 5 under the same
        // promotion must not count.
        await SoldAsync(goods.GoodsId, sku1, promotion.Id, me, 1, 2);
        await SoldAsync(goods.GoodsId, sku1, promotion.Id, Guid.NewGuid(), 5);

        using var _ = _fixture.SignIn(me);
        // The ids include a repeat and an unknown id, to show that order and duplicates are kept
        // while unknown ids are dropped.
        var info = await _service.ShopGoodsBySKUAsync(new ShopGoodsBySKURequestDto { SkuIds = new() { sku2, sku1, sku2, Guid.NewGuid() } });

        Assert.Equal(new[] { sku2, sku1, sku2 }, info.SKUGoods.Select(x => x.SKUId));
        Assert.Equal((3, promotion.Id), (info.SKUGoods[1].BuyCount, info.SKUGoods[1].MarketingInfo.Id));
        // The 2kg SKU is in no promotion, so its MarketingInfo is null.
        Assert.Null(info.SKUGoods[0].MarketingInfo);
        // The purchase limit of 3 and the two pictures come from the seed's request.
        Assert.Equal(3, info.SKUGoods[0].GoodsInfo.Config.LimitsPurchases.LimitCount);
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, info.SKUGoods[0].GoodsInfo.Thumb);
        // With no SKU ids, the SKU list is null rather than empty.
        Assert.Null((await _service.ShopGoodsBySKUAsync(new ShopGoodsBySKURequestDto())).SKUGoods);
    }

    [Fact]
    public async Task Activity_lookups_by_sku_by_promotion_row_and_by_goods_only_while_running()
    {
        var (seed, goods, sku1, sku2) = await GoodsAsync();
        var running = await seed.PromotionAsync(ShopMarketingType.LimitedTimeDiscount, ShopMarketingGoodsJoinType.ShopGoodsPart, null, null, (goods.GoodsId, sku1, 70));
        // A sale that ended two days ago lists the 2kg SKU, so none of the lookups below may
        // return it.
        await seed.PromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.ShopGoodsPart, DateTime.Now.AddDays(-3), DateTime.Now.AddDays(-2), (goods.GoodsId, sku2, 70));
        var row = (await _fixture.ListAsync<Marketing.MarketingActivityGoods>(x => x.MarketingId == running.Id)).Single();

        // The result is narrowed to this goods before asserting that only the running promotion's
        // 1kg SKU is left.
        var bySku = (await _service.GetMarketingInfoListBySKUAsync(new ShopGoodsBySKURequestDto { SkuIds = new() { sku1, sku2 } })).Where(x => x.GoodsList.Single().GoodsId == goods.GoodsId);
        Assert.Equal(sku1, Assert.Single(bySku).GoodsList.Single().SkuId);
        // Looks a promotion up by its goods row's id, not by the promotion id.
        Assert.Equal(running.Id, Assert.Single(await _service.GetMarketingInfoByMarketingIdAsync(row.Id, null)).Id);
        var byGoods = Assert.Single(await _service.GetMarketingGoodsListAsync(goods.GoodsId, null));
        Assert.Equal((running.Id, sku1), (byGoods.Id, Assert.Single(byGoods.GoodsList).SkuId));
        // Passing a SKU id where a goods id is expected matches nothing.
        Assert.Empty(await _service.GetMarketingGoodsListAsync(sku1, null));
    }

    [Fact]
    public async Task Older_sku_list_gives_the_default_sku_of_each_goods_or_the_skus_asked_for()
    {
        var (seed, goods, sku1, sku2) = await GoodsAsync();

        // Without SKU ids, each goods of the channel gives one row for its default SKU, so this
        // channel gives one row with the 1kg SKU.
        var defaults = await _service.GetGoodSkuPageAsync(new GoodSkuPageRequestDto { ChannelId = seed.ChannelId, MaxResultCount = 10 });
        // Asking for the 2kg SKU returns that SKU together with its goods.
        var asked = await _service.GetGoodSkuPageAsync(new GoodSkuPageRequestDto { ChannelId = seed.ChannelId, MaxResultCount = 10, GoodsSkuIds = new() { sku2 } });

        Assert.Equal((1L, sku1), (defaults.TotalCount, Assert.Single(defaults.Items).GoodsSku.Id));
        Assert.Equal((goods.GoodsId, sku2), (Assert.Single(asked.Items).Goods.Id, asked.Items[0].GoodsSku.Id));
    }

    [Fact]
    public async Task Older_sku_list_gives_one_row_per_sku_asked_for_and_leaves_the_stored_skus_unchanged()
    {
        var (seed, goods, sku1, sku2) = await GoodsAsync();
        // The 1kg SKU is put into a flash sale so that one of the asked SKUs is in a promotion.
        await seed.ShownPromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.Part, goods.GoodsId, sku1);

        var asked = await _service.GetGoodSkuPageAsync(new GoodSkuPageRequestDto { ChannelId = seed.ChannelId, MaxResultCount = 10, GoodsSkuIds = new() { sku1, sku2 } });

        Assert.Equal(new[] { sku1, sku2 }.OrderBy(x => x), asked.Items.Select(x => x.GoodsSku.Id).OrderBy(x => x));
        // Both rows come back with an empty title.
        Assert.All(asked.Items, x => Assert.Equal("", x.GoodsSku.Title));
        var stored = (await _fixture.ListAsync<GoodsSKU>(x => x.GoodsId == goods.GoodsId)).OrderBy(x => x.Name);
        // The stored SKUs still carry their titles and pictures, so building the list did not
        // write back to them.
        Assert.Equal(new[] { ("SKU 1kg", "1kg.jpg"), ("SKU 2kg", "2kg.jpg") }, stored.Select(x => (x.Title, x.Thumb)));
    }

    [Fact]
    public async Task Shop_sku_list_runs_beside_a_new_goods_promotion_and_shows_no_progress_without_sales_or_stock()
    {
        var (seed, goods, sku1, sku2) = await GoodsAsync();
        // A flash sale on the 1kg SKU, running beside a new-goods promotion that lists the 2kg
        // SKU.
        var flash = await seed.ShownPromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.Part, goods.GoodsId, sku1);
        await seed.ShownPromotionAsync(ShopMarketingType.CompletedGoods, ShopMarketingGoodsJoinType.Newstore, goods.GoodsId, sku2);
        var request = new GoodSkuPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, SortType = GoodsSortType.PriceDesc, PageIndex = 1, PageSize = 10 };

        var page = await _service.PageAsync(request);

        Assert.Equal(new[] { sku2, sku1 }, page.Items.Select(x => x.ShopGoodsSkuInfo.SkuId));
        // The 2kg SKU shows no MarketingInfo even though it is listed in the new-goods promotion.
        Assert.Null(page.Items[0].MarketingInfo);
        var listed = (Marketing.MarketingInfo)page.Items[1].MarketingInfo;
        // No sales were recorded for the flash sale, so its progress is 0.
        Assert.Equal((flash, 0M), (listed.MarketingId, listed.Progress));
        request.MarketingId = flash;
        // Filtering by the sale gives its single SKU, still at progress 0.
        Assert.Equal(0M, ((Marketing.MarketingInfo)Assert.Single((await _service.PageAsync(request)).Items).MarketingInfo).Progress);
    }

    [Fact]
    public async Task Promotion_lookup_by_sku_gives_only_the_promotions_listing_it()
    {
        var (seed, goods, sku1, sku2) = await GoodsAsync();
        var flash = await seed.ShownPromotionAsync(ShopMarketingType.FlashSale, ShopMarketingGoodsJoinType.Part, goods.GoodsId, sku1);

        // The 2kg SKU is in no promotion, so its lookup is empty, while the 1kg SKU's gives only
        // the flash sale.
        Assert.Empty(await _service.GetMarketingInfoListBySKUAsync(new ShopGoodsBySKURequestDto { SkuIds = new() { sku2 } }));
        Assert.Equal(flash, Assert.Single(await _service.GetMarketingInfoListBySKUAsync(new ShopGoodsBySKURequestDto { SkuIds = new() { sku1 } })).Id);
    }
}
