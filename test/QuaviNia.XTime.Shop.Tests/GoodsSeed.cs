/*
 * Builds test data for the goods and marketing tests. CreateAsync writes a site and channel unique
 * to each seed, plus a supplier, three categories, a tag and an equity card inserted straight into
 * the fixture. Request and Sku only build DTOs from the ids CreateAsync stored. The instance
 * CreateAsync sends a request through the goods admin service, and the promotion methods create a
 * promotion through the marketing admin service, switch it to Display and read its row back by a
 * unique title.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Site.Enum;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.Tag;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// A site and channel of their own with what no job of the Goods area creates (supplier, categories, a tag, a
/// member card), and goods made through the admin service as a signed-in admin.
/// </summary>
public sealed class GoodsSeed
{
    /// <summary>
    /// The fixture is used for direct inserts and reads and for resolving the admin services.
    /// </summary>
    private readonly ShopFixture _fixture;

    /// <summary>
    /// "site-" plus the first 12 hex digits of a new Guid, so each seed has a site code of its own;
    /// the channel and tag use 8 digits the same way.
    /// </summary>
    public string Site { get; } = "site-" + Guid.NewGuid().ToString("N")[..12];
    public string Channel { get; } = "ch-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Set once by the static CreateAsync after the inserts.
    /// </summary>
    public Guid ChannelId { get; private set; }
    public Guid SupplierId { get; private set; }
    public Guid CategoryA { get; private set; }
    public Guid CategoryB { get; private set; }
    public Guid CategoryC { get; private set; }
    public Guid CardId { get; private set; }
    public string Tag { get; } = "tag-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Private, so a seed is only had through the static CreateAsync, which fills the ids that
    /// Request reads.
    /// </summary>
    private GoodsSeed(ShopFixture fixture) => _fixture = fixture;

    public static async Task<GoodsSeed> CreateAsync(ShopFixture fixture)
    {
        var seed = new GoodsSeed(fixture);
        var site = new Sites { Code = seed.Site };
        // The site is inserted first; the channel then takes site.Id.
        await fixture.InsertAsync(site);
        var channel = new Channels { Code = seed.Channel, SiteId = site.Id };
        var supplier = new Supplier.Supplier();
        var categories = new[] { new Categories(), new Categories(), new Categories() };
        // The card Request prices goods at 8 for.
        var card = new EquityCards { Name = "金卡", ICO = "gold.png", Synopsis = "会员", Price = 99M };
        await fixture.InsertAsync(channel);
        await fixture.InsertAsync(supplier);
        await fixture.InsertAsync(categories);
        // The tag named by Tag, with the tag type the Type field sets; Request names it and one
        // name that has no row.
        await fixture.InsertAsync(new Tags { Name = seed.Tag, Type = TagType.商品标签 });
        await fixture.InsertAsync(card);
        (seed.ChannelId, seed.SupplierId, seed.CardId) = (channel.Id, supplier.Id, card.Id);
        (seed.CategoryA, seed.CategoryB, seed.CategoryC) = (categories[0].Id, categories[1].Id, categories[2].Id);
        return seed;
    }

    /// <summary>
    /// One category, price 10, stock 5 and a limit of 3 a buyer. The goods have two tag names, of
    /// which only Tag was inserted, and a card price of 8 for the seeded card. The distribution
    /// config has a first-level percent of -5 and a second-level percent of 10.
    /// </summary>
    public GoodsCreateRequestDto Request(string name, params GoodsSkuCreateUpdateDto[] skus) => new()
    {
        SiteCode = Site,
        ChannelCode = Channel,
        GoodsBasicInfo = new GoodsBasicInfoDto
        {
            Name = name, Type = 1, Thumbs = new() { "a.jpg", "b.jpg" }, Price = 10M, Stock = 5, Status = GoodsStatus.Release,
            SupplierId = SupplierId, CategoryIds = new() { CategoryA }, TagNames = new() { Tag, "no-such-tag" },
            EquityCardPrice = new() { new EquityCardPriceDto { Id = CardId, Price = 8M } }
        },
        GoodsSkus = skus.ToList(),
        StockAndPurchaseLimits = new StockAndPurchaseLimitsDto { MinBuy = 1, LimitPurchase = new LimitPurchaseDto { Type = LimitPurchaseType.LimitAll, LimitCount = 3 } },
        DistributionConfig = new DistributionConfigDto { IsDistribution = true, PercentLv1 = -5M, PercentLv2 = 10M },
        DeliveryConfigs = new DeliveryConfigDto(),
        GoodsInfoIntroduce = "<p>好吃</p>"
    };

    /// <summary>
    /// The SKU's card price is one less than its price and names no card id. For example,
    /// Sku("1kg", 10M, 5) gives a card price of 9.
    /// </summary>
    public static GoodsSkuCreateUpdateDto Sku(string name, decimal price, int stock, int sort = 0) => new()
    {
        Title = "SKU " + name, Name = name, Specifications = name, Price = price, Stock = stock, Sort = sort, Thumb = name + ".jpg",
        EquityCardPrice = new() { new EquityCardPriceDto { Price = price - 1 } }
    };

    /// <summary>Creates the goods as a signed-in admin; its result.</summary>
    public async Task<GoodsCreateUpdateResponseDto> CreateAsync(GoodsCreateRequestDto request)
    {
        // A new random id signs in as the admin for this one call.
        using var _ = _fixture.SignIn(Guid.NewGuid());
        return await _fixture.Get<IShopGoodsAdminAppService>().CreateGoodsAsync(request);
    }

    /// <summary>A promotion made and shown by the admin's jobs, running now (or in the window given, shown only if now is in it), listing the SKUs at 9.</summary>
    public Task<Marketing.Marketing> PromotionAsync(ShopMarketingType type, ShopMarketingGoodsJoinType joinType, DateTime? start, DateTime? end, params (Guid GoodsId, Guid SkuId, int Stock)[] skus) =>
        PromotionAsync(type, joinType, start, end, false, skus.Select(x => new ShopMarketingActivityGoodsDto { GoodsId = x.GoodsId, SkuId = x.SkuId, GoodType = ShopMarketingGoodType.Normal, PresentPrice = 9M, Stock = x.Stock }).ToArray());

    /// <summary>A promotion made and shown by the admin's jobs, with the goods rows given (and coupons allowed or not); no purchase cap, a group buy of two.</summary>
    public async Task<Marketing.Marketing> PromotionAsync(ShopMarketingType type, ShopMarketingGoodsJoinType joinType, DateTime? start, DateTime? end, bool useCoupon, params ShopMarketingActivityGoodsDto[] goods)
    {
        // The admin sign-in lasts for both the create and the status change.
        using var _ = _fixture.SignIn(Guid.NewGuid());
        var admin = _fixture.Get<IShopMarketingAdminAppService>();
        // A title unique to this call, by which the new row is found after the create.
        var title = "活动" + Guid.NewGuid().ToString("N")[..8];
        // A missing start or end becomes a day before or after now. The config sets no purchase
        // cap and a group of two within 24 hours.
        Assert.True((await admin.CreateAsync(new ShopMarketingCreateDto
        {
            SiteCode = Site, ChannelCode = Channel, Title = title, Tag = "抢", Type = type, GoodsJoinType = joinType,
            StartTime = start ?? DateTime.Now.AddDays(-1), EndTime = end ?? DateTime.Now.AddDays(1), Config = "{\"IsPurChase\":false,\"GroupNumber\":2,\"GroupTimeLimit\":24}", UseCoupon = useCoupon, GoodsList = goods.ToList()
        })).Result);
        var marketing = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == title)).Single();
        // Display succeeds exactly when now lies between the stored start and end, and the assert
        // checks that match.
        var shown = await admin.UpdateMarketingStatusFunctionAsync(marketing.Id, new ShopMarketingStatusUpdateDto { Status = Status.Display });
        Assert.Equal(marketing.StartTime <= DateTime.Now && marketing.EndTime >= DateTime.Now, shown.Result);
        return marketing;
    }

    /// <summary>A promotion of one SKU made and shown by the newer admin form, running from an hour ago for two days, with the config given; its id.</summary>
    public async Task<Guid> ShownPromotionAsync(ShopMarketingType type, ShopMarketingGoodsJoinType joinType, Guid goodsId, Guid skuId, string config = "{}")
    {
        // The newer form takes a random AppId and the site list "s1" rather than the seed's site
        // and channel.
        var admin = _fixture.Get<IShopMarketingAdminAppService>();
        var title = "活动-" + Guid.NewGuid();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        Assert.True((await admin.AddMarketingFunctionAsync(new ShopMarketingCreateDto
        {
            AppId = Guid.NewGuid(), Title = title, StartTime = DateTime.Now.AddHours(-1), EndTime = DateTime.Now.AddDays(2), Type = type, GoodsJoinType = joinType,
            SiteIds = new() { "s1" }, Config = config, MarketingGoodsSku = new() { (ShopMarketingGoodType.Sku, goodsId, skuId, 2) }
        })).Result);
        // The row is found by its unique title to get the id.
        var id = (await _fixture.ListAsync<Marketing.Marketing>(x => x.Title == title)).Single().Id;
        // The window runs from an hour ago to two days ahead, so switching to Display must
        // succeed.
        Assert.True((await admin.UpdateMarketingStatusFunctionAsync(id, new ShopMarketingStatusUpdateDto { Status = Status.Display })).Result);
        return id;
    }
}
