/*
 * Tests the distribution services: invite codes, binding users to inviters in two layers, a
 * salesperson's commission summary, order and member pages, the settlement run and the rollback of
 * a refunded line. Helpers insert users into the identity, user and shop tables, fetch codes or
 * bind to them under a sign-in, and insert commissions waiting for settlement.
 * CommissionedOrderAsync combines them into a finished order whose line pays the top inviter 3.50
 * on layer 1 and the middle inviter 0.80 on layer 2. Results are checked through the stored
 * commission, balance, capital and log rows.
 */
using QuaviNia.XTime.Shop.Distribution;
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop.Dto.ShopDistribution;
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Invite codes and links, a salesperson's commission, orders and members, the settlement and the rollback.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopDistributionAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IDistributionUserCodesAppService _codes;
    private readonly IDistributionUserRelationshipAppService _relationships;
    private readonly IShopDistributionAppService _distribution;

    public ShopDistributionAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _codes = fixture.Get<IDistributionUserCodesAppService>();
        _relationships = fixture.Get<IDistributionUserRelationshipAppService>();
        _distribution = fixture.Get<IShopDistributionAppService>();
    }

    /// <summary>A user of the site, as the identity and shop tables hold them.</summary>
    private async Task<Guid> UserAsync(string site, string name, Guid? id = null)
    {
        // The same id goes into the user, identity and site-extension rows, so each table resolves
        // the same name. Passing an id lets the seeded buyer be registered too. The mobile is
        // "138" plus the name's length, for example "1385" for a five-letter name.
        var userId = id ?? Guid.NewGuid();
        await _fixture.InsertAsync(new Domain.Users.Users(userId) { Name = name });
        await _fixture.InsertAsync(new IdentityUser(userId) { Name = name });
        await _fixture.InsertAsync(new UserExtends { UserId = userId, SiteCode = site, Nickname = name, Mobile = "138" + name.Length, CreationTime = DateTime.Now });
        return userId;
    }

    private async Task<string> CodeAsync(Guid userId)
    {
        // Reads the code as the signed-in user. The first call makes it, and later calls return
        // the stored one.
        using var _ = _fixture.SignIn(userId);
        return (await _codes.SelectAsync()).Code;
    }

    private async Task<bool> BindAsync(Guid userId, string site, string code)
    {
        using var _ = _fixture.SignIn(userId);
        // Returns the service's answer rather than throwing, so refused bindings show up as false.
        return (await _relationships.CreateUserRelationshipAsync(new CreateUserRelationshipRequestDto { siteCode = site, inviterCode = code })).Result;
    }

    /// <summary>
    /// Each inserted commission starts as waiting for settlement, the state that the settlement and
    /// rollback tests start from.
    /// </summary>
    private Task InsertCommissionAsync(Guid orderGoodsId, Guid userId, int layer, decimal commission) =>
        _fixture.InsertAsync(new DistributionCommission { OrderGoodsId = orderGoodsId, DistributionUserId = userId, Layer = layer, Commission = commission, Status = ShopCommissionStatus.ToBeSettled });

    [Fact]
    public async Task My_invite_code_is_made_once()
    {
        var userId = Guid.NewGuid();
        var code = await CodeAsync(userId);

        // The code has 8 characters, a second call returns the same code, and only one row is
        // stored.
        Assert.Equal(8, code.Length);
        Assert.Equal(code, await CodeAsync(userId));
        Assert.Equal(code, (await _fixture.ListAsync<DistributionUserCodes>(x => x.UserId == userId)).Single().Code);
        using var _ = _fixture.SignIn(userId);
        // Creating a code again for a user who already has one throws.
        await Assert.ThrowsAsync<DataAlreadyExistsErrorException>(() => _codes.CreateFunctionAsync(userId));
    }

    [Fact]
    public async Task Bind_to_an_inviter_code_on_two_layers()
    {
        var site = await _fixture.CreateSiteAsync();
        var (alice, bob, carol) = (await UserAsync(site, "Alice"), await UserAsync(site, "Bob"), await UserAsync(site, "Carol"));
        var (aliceCode, bobCode) = (await CodeAsync(alice), await CodeAsync(bob));

        // An unknown code and the user's own code are refused, and so is a second binding of an
        // already bound user.
        Assert.False(await BindAsync(bob, site, "NOSUCHCD"));
        Assert.False(await BindAsync(bob, site, bobCode));
        Assert.True(await BindAsync(bob, site, aliceCode));
        Assert.False(await BindAsync(bob, site, aliceCode));
        Assert.True(await BindAsync(carol, site, bobCode));

        using var _ = _fixture.SignIn(alice);
        var page = await _relationships.GetPageAsync(new DistributionUserRelationshipPageRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10 });
        // The top inviter sees the direct invitee on layer 1 and that invitee's own invitee on
        // layer 2.
        Assert.Equal(new[] { ("Bob", 1), ("Carol", 2) }, page.Items.Select(x => (x.UserName, x.Layer)).OrderBy(x => x.Item2));
        // The chain of the bottom user lists that user first and the inviter next.
        var carolLinks = await _relationships.SelectUserRelationshipFunctionAdminAsync(carol);
        Assert.Equal(carol, carolLinks[0].UserId);
        Assert.Equal(bob, carolLinks[1].UserId);
    }

    /// <summary>
    /// Alice invited Bob, Bob invited the buyer of a finished, paid order; Alice earns 3.50 on the order's line,
    /// Bob 0.80 on the layer above.
    /// </summary>
    private async Task<(OrderSeed Seed, Guid Alice, Guid Bob)> CommissionedOrderAsync()
    {
        var seed = await OrderSeed.CreateAsync(_fixture, OrderStatus.Completed, DateTime.Now.AddHours(-2));
        var (alice, bob) = (await UserAsync(seed.Site, "Alice"), await UserAsync(seed.Site, "Bob"));
        await UserAsync(seed.Site, "Buyer", seed.UserId);
        // The bindings build the chain top inviter, then middle inviter, then buyer.
        Assert.True(await BindAsync(bob, seed.Site, await CodeAsync(alice)));
        Assert.True(await BindAsync(seed.UserId, seed.Site, await CodeAsync(bob)));
        // Marks the line with the top inviter as its first distributor.
        seed.Goods.FirstDistributionUserId = alice;
        await _fixture.UpdateAsync(seed.Goods);
        await InsertCommissionAsync(seed.Goods.Id, alice, 1, 3.50M);
        await InsertCommissionAsync(seed.Goods.Id, bob, 2, 0.80M);
        // Preset balance of the top inviter, which later figures are traced from: 10 pending
        // settlement, 5 total earnings, 7 in WithdrawCash and 2 pending withdrawal audit.
        await _fixture.InsertAsync(new UserCommissions { UserId = alice, SiteCode = seed.Site, PendingSettlement = 10M, TotalEarnings = 5M, WithdrawCash = 7M, PendingAuditingWithdraw = 2M });
        return (seed, alice, bob);
    }

    [Fact]
    public async Task My_commission_orders_and_members()
    {
        var (seed, alice, _) = await CommissionedOrderAsync();
        using var _ = _fixture.SignIn(alice);

        // The summary passes the preset 7, 2 and 5 through. It counts one first-layer and one
        // second-layer member, and sums 20 of first-layer trade from the line.
        var summary = await _distribution.GetUserCommissionAsync(new ShopDistributionUserCommissionRequestDto());
        Assert.Equal((7M, 2M, 5M, 1, 20M, 1), (summary.WithdrawalCommission, summary.WithdrawalPendingCommission, summary.TotalCommission,
            summary.FirstDistributionNum, summary.FirstDistributionTotalTransactionAmount, summary.SecondDistributionNum));

        // Status 0 lists the line with its 3.50 still waiting for settlement; status 2 lists
        // nothing yet.
        var waiting = await _distribution.GetShopDistributionOrderPageAsync(new ShopDistributionOrderPageRequestDto { Status = 0, PageIndex = 1, PageSize = 10 });
        var row = waiting.Items.Single();
        Assert.Equal((seed.Order.No, 3.50M, 3.50M, seed.Goods.ActualPrice, seed.Goods.Price, 2), (row.OrderOrderNo, row.OrderDistributionCommission, row.WaitingForSettlement, row.GoodsSalePrice, row.GoodsRetailPrice, row.GoodsQuantity));
        Assert.Empty((await _distribution.GetShopDistributionOrderPageAsync(new ShopDistributionOrderPageRequestDto { Status = 2, PageIndex = 1, PageSize = 10 })).Items);

        // Members of both layers appear by nickname. Layer 2, filtered by part of a name, finds
        // only the buyer.
        var members = await _distribution.GetShopDistributionMemberPageAsync(new ShopDistributionMemberPageRequestDto { PageIndex = 1, PageSize = 10 });
        Assert.Equal(new[] { "Bob", "Buyer" }, members.Items.Select(x => x.UserNickName).OrderBy(x => x));
        var secondLayer = await _distribution.GetShopDistributionMemberPageAsync(new ShopDistributionMemberPageRequestDto { LayerNumber = 2, Keyword = "Buy", PageIndex = 1, PageSize = 10 });
        Assert.Equal(seed.UserId, secondLayer.Items.Single().UserId);

        using var __ = _fixture.SignIn(Guid.NewGuid());
        // A user with no invitees counts no first-layer members.
        Assert.Equal(0, (await _distribution.GetUserCommissionAsync(new ShopDistributionUserCommissionRequestDto())).FirstDistributionNum);
    }

    [Fact]
    public async Task Settlement_credits_finished_paid_orders_of_the_site_once()
    {
        var (seed, alice, bob) = await CommissionedOrderAsync();
        // An unpaid order on the same site and a second finished order, each with a 9 commission
        // for the top inviter. Neither commission is expected to settle in this site's run.
        var unpaid = new Orders { No = "U1", SiteCode = seed.Site, Status = OrderStatus.WaitForPayment, IsEnableRefund = true, FinishTime = DateTime.Now.AddHours(-2) };
        var other = await OrderSeed.CreateAsync(_fixture, OrderStatus.Completed, DateTime.Now.AddHours(-2));
        await _fixture.InsertAsync(unpaid);
        var unpaidGoods = new OrderGoods { OrderId = unpaid.Id, SiteCode = seed.Site, FirstDistributionUserId = alice };
        await _fixture.InsertAsync(unpaidGoods);
        await InsertCommissionAsync(unpaidGoods.Id, alice, 1, 9M);
        await InsertCommissionAsync(other.Goods.Id, alice, 1, 9M);

        using var _ = _fixture.SignIn(null);
        // The run is repeated over the same window, so a second credit would show in the balances.
        for (var run = 0; run < 2; run++)
        {
            await _distribution.CommissionCalcFunctionAsync(DateTime.Now.AddDays(-1), DateTime.Now, seed.Site);
        }

        var commissions = await _fixture.ListAsync<DistributionCommission>(x => x.DistributionUserId == alice || x.DistributionUserId == bob);
        // Only the paid, finished order's commissions become received; both 9 commissions stay
        // waiting.
        Assert.Equal(new[] { (3.50M, ShopCommissionStatus.ToBeReceived), (0.80M, ShopCommissionStatus.ToBeReceived), (9M, ShopCommissionStatus.ToBeSettled), (9M, ShopCommissionStatus.ToBeSettled) },
            commissions.Select(x => (x.Commission, x.Status)).OrderByDescending(x => x.Status).ThenByDescending(x => x.Commission));
        var aliceCommission = (await _fixture.ListAsync<UserCommissions>(x => x.UserId == alice)).Single();
        // The 3.50 is credited once: pending 10 − 3.50 = 6.50, earnings 5 + 3.50 = 8.50, and
        // capital 3.50.
        Assert.Equal((6.50M, 8.50M), (aliceCommission.PendingSettlement, aliceCommission.TotalEarnings));
        // The middle inviter had no balance row, so the run creates one with 0.80 earned.
        Assert.Equal(0.80M, (await _fixture.ListAsync<UserCommissions>(x => x.UserId == bob)).Single().TotalEarnings);
        Assert.Equal(3.50M, (await _fixture.ListAsync<UserExtends>(x => x.UserId == alice)).Single().Capital);
        // One log row for the order records the users and amounts of both layers and a success
        // status.
        var log = (await _fixture.ListAsync<DistributionCommissionCalcLogs>(x => x.OrderId == seed.Order.Id)).Single();
        Assert.Equal((alice, 3.50M, bob, 0.80M, ShopDistributionCommissionCalcStatus.Success),
            (log.FirstDistributionUserId.Value, log.FirstDistributionCommission, log.SecondDistributionUserId.Value, log.SecondDistributionCommission, log.Status));
    }

    [Fact]
    public async Task A_failed_settlement_of_an_order_keeps_nothing_of_it_for_a_later_run()
    {
        var (seed, alice, bob) = await CommissionedOrderAsync();
        // Bob has an account on a second site too, so crediting his capital fails.
        await _fixture.InsertAsync(new UserExtends { UserId = bob, SiteCode = "other-" + seed.Site, Nickname = "Bob", CreationTime = DateTime.Now });

        using var _ = _fixture.SignIn(null);
        // The failure undoes the whole order. No commission changes state, the top inviter keeps
        // 10 pending, 5 earned and no capital, the middle inviter gets no balance row, and the log
        // records the failure.
        await _distribution.CommissionCalcFunctionAsync(DateTime.Now.AddDays(-1), DateTime.Now, seed.Site);

        Assert.All(await _fixture.ListAsync<DistributionCommission>(x => x.OrderGoodsId == seed.Goods.Id), x => Assert.Equal(ShopCommissionStatus.ToBeSettled, x.Status));
        var aliceCommission = (await _fixture.ListAsync<UserCommissions>(x => x.UserId == alice)).Single();
        Assert.Equal((10M, 5M), (aliceCommission.PendingSettlement, aliceCommission.TotalEarnings));
        Assert.Equal(0M, (await _fixture.ListAsync<UserExtends>(x => x.UserId == alice)).Single().Capital);
        Assert.Empty(await _fixture.ListAsync<UserCommissions>(x => x.UserId == bob));
        Assert.Equal(ShopDistributionCommissionCalcStatus.Fail, (await _fixture.ListAsync<DistributionCommissionCalcLogs>(x => x.OrderId == seed.Order.Id)).Single().Status);
    }

    [Fact]
    public async Task Rollback_of_a_refunded_line_takes_the_pending_commission_back_once()
    {
        var (seed, alice, bob) = await CommissionedOrderAsync();
        // A second-layer 0.50 for the top inviter on the same line, so the rollback takes back
        // 3.50 + 0.50 from one balance.
        await InsertCommissionAsync(seed.Goods.Id, alice, 2, 0.50M);
        // A finished order whose line names no first distributor.
        var noReferrer = await OrderSeed.CreateAsync(_fixture, OrderStatus.Completed, DateTime.Now);
        await InsertCommissionAsync(noReferrer.Goods.Id, alice, 1, 1M);
        var admin = _fixture.Get<IShopDistributionAdminAppService>();

        using var _ = _fixture.SignIn(Guid.NewGuid());
        await admin.ShopDistributionCommissionRollBackAsync(seed.Goods.Id);
        await admin.ShopDistributionCommissionRollBackAsync(noReferrer.Goods.Id);
        // An order line id that matches nothing throws.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => admin.ShopDistributionCommissionRollBackAsync(Guid.NewGuid()));

        // All three commissions of the rolled-back line become outstanding, while the line without
        // a first distributor keeps its commission waiting.
        Assert.All(await _fixture.ListAsync<DistributionCommission>(x => x.OrderGoodsId == seed.Goods.Id), x => Assert.Equal(ShopCommissionStatus.OutStanding, x.Status));
        Assert.Equal(ShopCommissionStatus.ToBeSettled, (await _fixture.ListAsync<DistributionCommission>(x => x.OrderGoodsId == noReferrer.Goods.Id)).Single().Status);
        // Pending drops by the top inviter's 3.50 and 0.50: 10 − 4 = 6. The middle inviter, who
        // had no balance row, still has none.
        Assert.Equal(6M, (await _fixture.ListAsync<UserCommissions>(x => x.UserId == alice)).Single().PendingSettlement);
        Assert.Empty(await _fixture.ListAsync<UserCommissions>(x => x.UserId == bob));
    }
}
