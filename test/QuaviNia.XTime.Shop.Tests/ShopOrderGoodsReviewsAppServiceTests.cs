/*
 * Checks buyer reviews of order lines, and the shop's handling of them through the admin review
 * service. OrderSeed creates one order with a single line; the fixture inserts user rows so that
 * the review can carry the buyer. The buyer's calls run under the buyer's sign-in: awaiting lines,
 * creating a review, the buyer's own review page, and changing the anonymous flag. The admin's
 * reply and status decide whether the review shows on that page.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Domain.Users;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Dto.Admin;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrderGoodsReviews;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Reviews of bought items by the buyer and the shop.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopOrderGoodsReviewsAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopOrderGoodsReviewsAppService _service;

    public ShopOrderGoodsReviewsAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        // The service is resolved from the fixture's container once per test instance.
        _service = fixture.Get<IShopOrderGoodsReviewsAppService>();
    }

    /// <summary>
    /// A five-star review with one image of the seed's single order line, for the seed's site and
    /// channel.
    /// </summary>
    private static CreateShopOrderGoodsReviewsRequestDto Review(OrderSeed seed) => new()
    {
        SiteCode = seed.Site, ChannelCode = seed.Channel, OrderId = seed.Order.Id, OrderGoodsId = seed.Goods.Id, Message = "很甜", Images = new() { "p1.jpg" }, Star = 5
    };

    /// <summary>
    /// The signed-in buyer's lines that still await a review in the seed's site channel, first page
    /// of ten.
    /// </summary>
    private Task<Volo.Abp.Application.Dtos.PagedResultDto<ShopOrderGoodsNotReviewsPageResponseDto>> AwaitingAsync(OrderSeed seed) =>
        _service.ShopOrderGoodsNotReviewsPageAsync(new ShopOrderGoodsNotReviewsPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, PageIndex = 1, PageSize = 10 });

    [Fact]
    public async Task A_completed_item_is_reviewed_once_and_the_review_shows_once_the_shop_lets_it()
    {
        // A finished order, dated a day back.
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.Finish, DateTime.Now.AddDays(-1));
        await _fixture.InsertAsync(new Users(seed.UserId) { Name = "张三" });
        // A second buyer's order that is only shipped, not finished.
        var shipped = await OrderSeed.CreateAsync(_fixture, OrderStatus.Shipped, DateTime.MinValue);
        await _fixture.InsertAsync(new Users(shipped.UserId) { Name = "李四" });
        using (_fixture.SignIn(shipped.UserId))
        {
            // A line whose order is only shipped cannot be reviewed.
            Assert.False((await _service.CreateShopOrderGoodsReviewsAsync(Review(shipped))).Result);
        }

        using var _ = _fixture.SignIn(seed.UserId);
        // Before any review, the finished order's line awaits one.
        Assert.Equal(seed.Goods.Id, (await AwaitingAsync(seed)).Items.Single().Id);
        Assert.True((await _service.CreateShopOrderGoodsReviewsAsync(Review(seed))).Result);
        // A second review of the same line is refused.
        Assert.False((await _service.CreateShopOrderGoodsReviewsAsync(Review(seed))).Result);
        // Once reviewed, the line no longer awaits a review.
        Assert.Empty((await AwaitingAsync(seed)).Items);
        var review = (await _fixture.ListAsync<OrderGoodsReviews>(x => x.ShopOrderGoodsId == seed.Goods.Id)).Single();
        // The review is stored as NotShow, with the message as its content and the goods name
        // copied from the order line.
        Assert.Equal((Status.NotShow, "很甜", "苹果"), (review.Status, review.Content, review.GoodsName));
        var mine = new ShopOrderGoodsReviewsPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, PageIndex = 1, PageSize = 10 };
        // While the review is NotShow, the buyer's own review page is empty.
        Assert.Empty((await _service.ShopOrderGoodsReviewsPageAsync(mine)).Items);

        var admin = _fixture.Get<IShopOrderGoodsReviewsAdminAppService>();
        // The admin finds the review by the order's id.
        Assert.Equal(review.Id, (await admin.ShopOrderGoodsReviewsAsync(seed.Order.Id)).Single().ShopOrderGoodsReviews.Id);
        // The admin replies and sets the review to Normal, which lets it show.
        Assert.True((await admin.UpdateShopOrderGoodsReviewsAsync(review.Id, new UpdateShopOrderGoodsReviewsRequestDto { BusinessReplyMessage = "谢谢", Status = Status.Normal })).Result);
        // This call also reports success, yet the checks below find the first reply and the Normal
        // status still in place.
        Assert.True((await admin.UpdateShopOrderGoodsReviewsAsync(review.Id, new UpdateShopOrderGoodsReviewsRequestDto { BusinessReplyMessage = "再谢", Status = Status.Close })).Result);

        // The review now shows on the buyer's page with the shop's first reply.
        Assert.Equal("谢谢", (await _service.ShopOrderGoodsReviewsPageAsync(mine)).Items.Single().BusinessReplyMessage);
        // The buyer can turn the review anonymous after it is shown.
        Assert.True((await _service.ChangeShopOrderGoodsReviewsAsync(review.Id, new ChangeShopOrderGoodsReviewsRequestDto { IsAnonymous = true })).Result);
        var detail = await _service.GetShopOrderGoodsReviewsAsync(review.Id);
        // The detail shows the anonymous flag, and the status is unchanged by that change.
        Assert.Equal((true, Status.Normal), (detail.IsAnonymous, detail.Status));
    }
}
