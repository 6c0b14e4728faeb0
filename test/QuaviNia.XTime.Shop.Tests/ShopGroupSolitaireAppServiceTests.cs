/*
 * Tests group solitaires from the distributor's side (create, change, publish, delete, page) and
 * from the admin's side (page, read, revoke, list paid orders). CreateAsync seeds a goods with two
 * SKUs and a distributor user. It then creates a solitaire running from an hour ago to a day
 * ahead, signed in as that distributor. That sign-in ends when CreateAsync returns, so each test
 * signs in again as it needs. The tests differ only in whether the solitaire is public when
 * created.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop.Dto;
using AdminDto = QuaviNia.XTime.Shop.Marketing.Dto.Admin;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Group solitaires of distributors and their oversight by the admin. The admin's page is not kept apart by site, so it
/// is searched by a title of the test's own.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopGroupSolitaireAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopGroupSolitaireAppService _service;
    private readonly IShopGroupSolitaireAdminAppService _admin;

    public ShopGroupSolitaireAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IShopGroupSolitaireAppService>();
        _admin = fixture.Get<IShopGroupSolitaireAdminAppService>();
    }

    /// <summary>A distributor, a goods with two SKUs and a running group solitaire of them; the distributor and the solitaire.</summary>
    private async Task<(Guid Distributor, GoodsSeed Seed, Guid Sku1, Guid Sku2, CreateShopGroupSolitaireRequestDto Request, Guid Id)> CreateAsync(bool isPublic)
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var goods = await seed.CreateAsync(seed.Request("苹果", GoodsSeed.Sku("1kg", 10M, 5), GoodsSeed.Sku("2kg", 20M, 5)));
        var distributor = new Domain.Users.Users(Guid.NewGuid()) { Name = "团长" };
        await _fixture.InsertAsync(distributor);
        var request = new CreateShopGroupSolitaireRequestDto
        {
            SiteCode = seed.Site, Title = "接龙-" + seed.Site, Images = new() { "a.jpg" }, StartTime = DateTime.Now.AddHours(-1), EndTime = DateTime.Now.AddDays(1),
            IsPublic = isPublic, SkuIds = goods.SkuInfoDtos.Select(x => x.SkuId).ToList()
        };
        // This is disposed when the method returns, so the caller is no longer signed in as the
        // distributor.
        using var _ = _fixture.SignIn(distributor.Id);
        var created = await _service.CreateShopGroupSolitaireAsync(request);
        Assert.True(created.Result);
        return (distributor.Id, seed, request.SkuIds[0], request.SkuIds[1], request, created.Id);
    }

    [Fact]
    public async Task Distributor_creates_changes_publishes_and_pages_group_solitaires()
    {
        var (distributor, seed, sku1, _, request, id) = await CreateAsync(isPublic: false);
        using var _ = _fixture.SignIn(distributor);
        var page = new GetShopGroupSolitairePageRequestDto { SiteCode = seed.Site, GroupSolitaireType = GroupSolitaireType.ToBepublished, PageIndex = 1, PageSize = 10 };
        // An unpublished solitaire appears under the to-be-published page of its distributor.
        Assert.Equal(id, Assert.Single((await _service.GetShopGroupSolitairePageAsync(page)).Items).Id);

        request.SkuIds = new() { Guid.NewGuid() };
        // A create that names an SKU id matching no row returns false.
        Assert.False((await _service.CreateShopGroupSolitaireAsync(request)).Result);
        var update = new UpdateShopGroupSolitaireRequestDto { Title = "改", Images = new() { "b.jpg" }, StartTime = request.StartTime, EndTime = request.EndTime, SkuIds = new() { sku1 } };
        // While unpublished, the title, images and SKU list can change; narrowing to sku1 drops
        // the 2kg SKU.
        Assert.True((await _service.UpdateShopGroupSolitaireAsync(id, update)).Result);
        Assert.True((await _service.PubilcShopGroupSolitaireAsync(new PubilcShopGroupSolitaireRequestDto { Id = id, IsPublic = true })).Result);
        // Once published, both update and delete are refused.
        Assert.False((await _service.UpdateShopGroupSolitaireAsync(id, update)).Result);
        Assert.False((await _service.DeleteShopGroupSolitaireAsync(id)).Result);

        var detail = await _service.GetShopGroupSolitaireAsync(id);
        // Published and inside its time window, the solitaire reads InProgress, with one goods
        // holding only the 1kg SKU.
        Assert.Equal(("改", GroupSolitaireType.InProgress, "1kg"), (detail.Title, detail.GroupSolitaireType, Assert.Single(Assert.Single(detail.ShopGroupSolitaireGoodsList).ShopGroupSolitaireGoodsSku).SkuName));
        // After one detail read, the stored visit count is 1.
        Assert.Equal(1, (await _fixture.ListAsync<GroupSolitaire>(x => x.Id == id)).Single().VisitCount);
        // SolitaireTotalCount counts this distributor's solitaires, which here is 1.
        Assert.Equal(1, (await _service.DistributionUserInfoAsync()).SolitaireTotalCount);
    }

    [Fact]
    public async Task An_unpublished_group_solitaire_of_mine_can_be_deleted()
    {
        var (distributor, _, _, _, _, id) = await CreateAsync(isPublic: false);
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // A user other than the distributor cannot delete the solitaire.
            Assert.False((await _service.DeleteShopGroupSolitaireAsync(id)).Result);
        }
        using var _ = _fixture.SignIn(distributor);
        Assert.True((await _service.DeleteShopGroupSolitaireAsync(id)).Result);
        // Deleting the solitaire also removes its goods rows.
        Assert.Empty(await _fixture.ListAsync<GroupSolitaireGoods>(x => x.GroupSolitaireId == id));
    }

    [Fact]
    public async Task Admin_pages_reads_and_revokes_group_solitaires_with_their_paid_orders()
    {
        var (distributor, seed, sku1, _, request, id) = await CreateAsync(isPublic: true);
        // One paid order with a pay date and one unpaid order, both linked to the solitaire below.
        var (paid, unpaid) = (new Orders { No = "P1", PaymentStatus = PaymentStatus.Paid, PayDate = DateTime.Now }, new Orders { No = "U1" });
        await _fixture.InsertAsync(paid, unpaid);
        var goodsId = (await _fixture.ListAsync<Goods.GoodsSKU>(x => x.Id == sku1)).Single().GoodsId;
        await _fixture.InsertAsync(new[] { paid, unpaid }.Select(o => new GroupSolitaireOrder { GroupSolitaireId = id, OrderId = o.Id, GoodsId = goodsId, SkuId = sku1 }).ToArray());
        // Each order gets a line of 2 units, with actual prices 20M for the paid order and 10M for
        // the unpaid one.
        await _fixture.InsertAsync(new[] { (paid, 20M), (unpaid, 10M) }.Select(x => new OrderGoods { OrderId = x.Item1.Id, GoodsId = goodsId, SKUId = sku1, Count = 2, ActualPrice = x.Item2 }).ToArray());
        using var _ = _fixture.SignIn(Guid.NewGuid());
        var page = new AdminDto.GetShopGroupSolitairePageRequestDto { SiteCode = seed.Site, Keyword = request.Title, GroupSolitaireType = GroupSolitaireType.Ongoing, PageIndex = 1, PageSize = 10 };

        var listed = Assert.Single((await _admin.GetShopGroupSolitairePageAsync(page)).Items);
        // OrderCount is 1 because the unpaid order is not counted.
        Assert.Equal(("团长", 1), (listed.DistributionUserName, listed.OrderCount));
        var detail = await _admin.GetShopGroupSolitaireAsync(id);
        // The two SKUs of one goods count as one goods, and the 20M money total comes from the
        // paid line only.
        Assert.Equal((1, 1, 20M), (detail.ShopGoodsCount, detail.OrderCount, detail.OrderMoney));
        // The order list shows only the paid order.
        Assert.Equal("P1", Assert.Single((await _admin.GetShopGroupSolitaireOrdersAsync(new AdminDto.GetShopGroupSolitaireOrdersPageRequestDto { Id = id, PageIndex = 1, PageSize = 10 })).Items).OrderNo);

        Assert.True((await _admin.UpdateShopGroupSolitaireStatusAsync(id)).Result);
        // Revoking an already revoked solitaire returns false.
        Assert.False((await _admin.UpdateShopGroupSolitaireStatusAsync(id)).Result);
        page.GroupSolitaireType = GroupSolitaireType.Revoked;
        Assert.Equal(id, Assert.Single((await _admin.GetShopGroupSolitairePageAsync(page)).Items).Id);
        page.SiteCode = "nope";
        // An unknown site code empties even the revoked page.
        Assert.Empty((await _admin.GetShopGroupSolitairePageAsync(page)).Items);
    }
}
