/*
 * Tests the non-admin goods service on goods made through GoodsSeed with the admin create path:
 * the detail used for editing, the introduction text, and stock adjustment across several SKUs. An
 * unknown goods id gives empty results rather than exceptions. A stock change that would run short
 * rejects the whole request.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class ShopGoodsAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopGoodsAppService _service;

    public ShopGoodsAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopGoodsAppService>();
    }

    [Fact]
    public async Task Goods_for_editing_with_categories_tags_skus_by_sort_and_its_limits()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        // The 2kg SKU is listed first but has the larger fourth argument, 2.
        var created = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("2kg", 20M, 3, 2), GoodsSeed.Sku("1kg", 10M, 5, 1)));

        using var _ = _fixture.SignIn(Guid.NewGuid());
        var detail = await _service.GetAppGoodsFunctionAsync(created.GoodsId);

        Assert.Equal(("苹果", seed.Tag, seed.CategoryA), (detail.GoodsBasicInfo.Name, Assert.Single(detail.GoodsBasicInfo.TagNames), Assert.Single(detail.GoodsBasicInfo.CategoryIds).Id));
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, detail.GoodsBasicInfo.Thumbs);
        // The SKUs come back ordered by that fourth argument, not by creation order.
        Assert.Equal(new[] { "1kg", "2kg" }, detail.GoodsSkus.Select(x => x.Name));
        Assert.Equal((1, 3), (detail.StockAndPurchaseLimits.MinBuy, detail.StockAndPurchaseLimits.LimitPurchase.LimitCount));
        // An unknown id returns a detail with a null GoodsBasicInfo rather than throwing.
        Assert.Null((await _service.GetAppGoodsFunctionAsync(Guid.NewGuid())).GoodsBasicInfo);
    }

    [Fact]
    public async Task Goods_introduction_or_null_without_one()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var created = await seed.CreateAsync(seed.Request("苹果"));

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // This is the introduction HTML that the seed's request carries.
        Assert.Equal("<p>好吃</p>", await _service.GetAppGoodsIntroduceFunctionAsync(created.GoodsId));
        Assert.Null(await _service.GetAppGoodsIntroduceFunctionAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Stock_adjustment_takes_stock_out_and_refuses_more_than_there_is_changing_nothing()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var created = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 3)));
        var (first, second) = (created.SkuInfoDtos[0].SkuId, created.SkuInfoDtos[1].SkuId);
        GoodsStockAdjustmentRequestDto Adjust(int firstCount, int secondCount) => new()
        {
            Type = GoodsStockAdjustmentType.Payment,
            SkuStockAdjustments = new() { new SkuStockAdjustmentDto { SkuId = first, AdjustmentCount = firstCount }, new SkuStockAdjustmentDto { SkuId = second, AdjustmentCount = secondCount } }
        };
        async Task<int[]> StockAsync()
        {
            var skus = await _fixture.ListAsync<GoodsSKU>(x => x.Id == first || x.Id == second);
            return new[] { skus.Single(x => x.Id == first).Stock, skus.Single(x => x.Id == second).Stock };
        }

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Payment with negative counts lowers both stocks: 5 − 2 = 3 and 3 − 1 = 2.
        await _service.StockAdjustmentAsync(Adjust(-2, -1));
        Assert.Equal(new[] { 3, 2 }, await StockAsync());

        // The second SKU would drop to 2 − 9 = −7, so the call throws BusinessException.
        await Assert.ThrowsAsync<BusinessException>(() => _service.StockAdjustmentAsync(Adjust(-1, -9)));
        // The first SKU's −1 is not applied either, so the request changes all of its SKUs or
        // none.
        Assert.Equal(new[] { 3, 2 }, await StockAsync());
    }
}
