/*
 * Exercises the equity-card admin and app services against the shared ShopFixture, from card setup
 * through invite codes, distribution levels, exchanges, records, pricing and activation. Each test
 * makes its own site, either directly or through CardAsync, so rows left by other tests in the
 * collection do not match its queries. UserAsync writes the user rows the services read, CardAsync
 * creates a card as an admin, and RecordAsync gives a user a record of that card through the app
 * service. Each test then calls the services inside SignIn scopes, checking both the returned
 * results and the rows read back with ListAsync.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Enum;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Equity cards: the admin's cards, groups, levels, exchanges and records; invite codes, links and levels; the price,
/// the purchase, the activation and the distribution settlement.
/// </summary>
[Collection(nameof(ShopCollection))]
public class EquityCardAppServiceTests
{
    /// <summary>
    /// The fixture comes from ShopCollection, so every test class in that collection shares it and
    /// anything it holds; tests keep apart through fresh sites and ids.
    /// </summary>
    private readonly ShopFixture _fixture;

    public EquityCardAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Writes one id into Users, IdentityUser and UserExtends, the last tying the user to the site.
    /// The phone is "138" plus Random.Shared.Next(10000000, 99999999), whose upper bound is
    /// exclusive, so eight digits from 10000000 to 99999998 make an 11-digit number.
    /// </summary>
    private async Task<Guid> UserAsync(string site, string name)
    {
        var userId = Guid.NewGuid();
        await _fixture.InsertAsync(new Domain.Users.Users(userId) { Name = name, PhoneNumber = "138" + Random.Shared.Next(10000000, 99999999) });
        await _fixture.InsertAsync(new IdentityUser(userId) { Name = name });
        await _fixture.InsertAsync(new UserExtends { UserId = userId, SiteCode = site, Avatar = name + ".png" });
        return userId;
    }

    /// <summary>A card of a new site, made by the admin; the site and the card's id.</summary>
    private async Task<(string Site, Guid CardId)> CardAsync(string code = "BanMiVIP")
    {
        var site = await _fixture.CreateSiteAsync();
        // A fresh random id stands in for the admin; the scope ends when CardAsync returns.
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Price 199 and the Config text "info" are what later tests read back. Each test passes
        // its own code except the activation test, which keeps the default.
        var created = await _fixture.Get<IEquityCardAdminAppService>().CreateFunctionAdminAsync(new EquityCardsCreateRequestDto
        {
            SiteCode = site, Name = "Gold", Code = code, Price = 199M, Status = 1, GetType = 1, Stock = 10, IsDistribution = true,
            Config = new EquityCardConfigDto { AdditionalInformation = "info" }
        });
        // A failed create stops the test here, before a caller can use an empty id.
        Assert.True(created.Result);
        return (site, created.Id);
    }

    /// <summary>The user's record of the card, valid from now for the days given, through the app.</summary>
    private async Task<Guid> RecordAsync(string site, Guid userId, Guid cardId, int days, string orderNo = "")
    {
        // The holder is signed in to create their own record; the purchase test shows that
        // creating one for a different user id returns false.
        using var _ = _fixture.SignIn(userId);
        // The window starts a day back so the record is already running and ends the given number
        // of days ahead. With days 0 it ends now, which the activation test relies on before it
        // pays. Config is a JSON string whose AdditionalInformation "form" the purchase test reads
        // back parsed.
        var created = await _fixture.Get<IEquityCardRecordsAppService>().CreateEquityCardRecordsFunctionAsync(new EquityCardRecordsCreateDto
        {
            SiteCode = site, UserId = userId, UserName = "holder", EquityCardId = cardId, ValidityStartTime = DateTime.Now.AddDays(-1),
            ValidityEndTime = DateTime.Now.AddDays(days), Config = "{\"AdditionalInformation\":\"form\"}", OrderNo = orderNo
        });
        Assert.True(created.Result);
        return created.RecordId;
    }

    [Fact]
    public async Task Admin_cards_are_made_listed_changed_and_kept_while_held()
    {
        // Card code C1 on a site of its own, so the name filter below finds just this card.
        var (site, cardId) = await CardAsync("C1");
        var admin = _fixture.Get<IEquityCardAdminAppService>();
        using var _ = _fixture.SignIn(Guid.NewGuid());

        // A known id updates; an unknown id returns a false Result rather than throwing.
        Assert.True((await admin.UpdateFunctionAdminAsync(cardId, new EquityCardsUpdateRequestDto { Name = "Gold+", Price = 299M, Status = 1, GetType = 1 })).Result);
        Assert.False((await admin.UpdateFunctionAdminAsync(Guid.NewGuid(), new EquityCardsUpdateRequestDto { Name = "x" })).Result);
        // The filter "Gold" still finds the card renamed "Gold+", so the name is not matched
        // exactly.
        var page = await admin.GetPageFunctionAdminAsync(new EquityCardsPageRequestDto { SiteCode = site, Name = "Gold", MaxResultCount = 10 });
        Assert.Equal(("Gold+", 299M), (page.Items.Single().Name, page.Items.Single().Price));
        Assert.Equal("Gold+", (await admin.SelectFunctionAdminAsync(cardId)).Name);
        // The stored row, not only the Result, is checked to carry status 2.
        Assert.True((await admin.UpdateEquityCardStatusFunctionAdminAsync(new EquityCardsUpdateStatusRequestDto { EquityCardsId = cardId, Status = 2 })).Result);
        Assert.Equal(2, (await _fixture.ListAsync<EquityCards>(x => x.Id == cardId)).Single().Status);
        // A second card, changed only in status, still stores its Config with the "info" text it
        // was created with.
        var (_, kept) = await CardAsync("C7");
        Assert.True((await admin.UpdateEquityCardStatusFunctionAdminAsync(new EquityCardsUpdateStatusRequestDto { EquityCardsId = kept, Status = 2 })).Result);
        Assert.Contains("info", (await _fixture.ListAsync<EquityCards>(x => x.Id == kept)).Single().Config);
        // For an id that was never created, the status change and the delete both return false,
        // and no row with that id or the empty Guid appears.
        var unknown = Guid.NewGuid();
        Assert.False((await admin.UpdateEquityCardStatusFunctionAdminAsync(new EquityCardsUpdateStatusRequestDto { EquityCardsId = unknown, Status = 2 })).Result);
        Assert.False((await admin.DeleteFunctionAdminAsync(unknown)).Result);
        Assert.Empty(await _fixture.ListAsync<EquityCards>(x => x.Id == unknown || x.Id == Guid.Empty));

        // Once a user holds a record of the card, the delete is refused and the card row stays.
        await RecordAsync(site, await UserAsync(site, "Holder"), cardId, 30);
        Assert.False((await admin.DeleteFunctionAdminAsync(cardId)).Result);
        Assert.Single(await _fixture.ListAsync<EquityCards>(x => x.Id == cardId));
    }

    [Fact]
    public async Task Admin_reads_distribution_groups_and_their_members()
    {
        // Groups and memberships are inserted straight into the fixture, so only the read side of
        // the service runs.
        var (site, userId, otherId) = (await _fixture.CreateSiteAsync(), Guid.NewGuid(), Guid.NewGuid());
        var group = new EquityCardDistributionGroups { SiteCode = site, Name = "Team" };
        await _fixture.InsertAsync(group);
        var membership = new EquityCardDistributionUserGroups { GroupId = group.Id, UserId = userId };
        await _fixture.InsertAsync(membership, new EquityCardDistributionUserGroups { GroupId = group.Id, UserId = otherId });
        var groups = _fixture.Get<IEquityCardDistributionGroupsAdminAppService>();
        using var _ = _fixture.SignIn(Guid.NewGuid());

        Assert.Equal("Team", (await groups.GetAsync(group.Id)).Name);
        // Both memberships count toward the group's total.
        Assert.Equal(2, (await groups.GetUserCountAsync(group.Id)).TotalCount);
        Assert.Equal(2, (await groups.GetListAsync(new List<Guid> { userId, otherId })).Count);
        // Looking up the membership by its own id returns the user it belongs to.
        Assert.Equal(userId, (await groups.GetUserGroupsAsync(membership.Id)).UserId);
        // The same membership asked for with otherId, a user it does not belong to, comes back
        // with an empty Id rather than null.
        Assert.Equal(Guid.Empty, (await groups.GetUserGroupsAsync(membership.Id, otherId)).Id);
        Assert.Equal(membership.Id, (await groups.GetUserGroupsByUserIdAsync(userId)).Id);
    }

    [Fact]
    public async Task Distribution_levels_are_unique_per_site_and_keep_their_rules()
    {
        var site = await _fixture.CreateSiteAsync();
        var levels = _fixture.Get<IEquityCardDistributionLevelsAdminAppService>();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Bonus 5, a condition of three distributions and one commission rule of 10% on layer 1;
        // the read below checks the percent and count survive storage.
        var config = new DistributionLevelConfigDto { Bonus = 5M, Condition = new DistributionLevelConditionDto { DistributionCount = 3 } };
        config.CommissionConfigList.Add(new DistributionLevelCommissionConfigDto { Layer = 1, Percent = 10M });
        // The site code is part of the name, so the name cannot clash with a level of another
        // test.
        Assert.True((await levels.CreateAsync(new EquityCardsDistributionLevelCreateRequestDto { SiteCode = site, Name = "Silver " + site, Sort = 1, Config = config })).Result);
        // A second level with the same site and name throws DataAlreadyExistsErrorException, even
        // with no config given.
        await Assert.ThrowsAsync<DataAlreadyExistsErrorException>(() => levels.CreateAsync(new EquityCardsDistributionLevelCreateRequestDto { SiteCode = site, Name = "Silver " + site }));

        var row = (await levels.GetPageAsync(new EquityCardDistributionLevelsPageRequestDto { SiteCode = site, Keyword = "Silver", PageIndex = 1, PageSize = 5 })).Items.Single();
        var level = await levels.GetAsync(row.Id);
        Assert.Equal((10M, 3), (level.Config.CommissionConfigList.Single().Percent, level.Config.Condition.DistributionCount));
        Assert.True((await levels.UpdateAsync(row.Id, new EquityCardsDistributionLevelUpdateRequestDto { Name = "Gold " + site, Sort = 2, Config = config })).Result);
        Assert.False((await levels.UpdateAsync(Guid.NewGuid(), new EquityCardsDistributionLevelUpdateRequestDto { Name = "x" })).Result);
        // The app-side lookup is given the new name with leading and trailing spaces and still
        // finds the level.
        Assert.Equal(row.Id, (await _fixture.Get<IEquityCardDistributionLevelsAppService>().GetByNameAsync($" Gold {site} ")).Id);

        // The first delete succeeds; deleting the same id again returns false.
        Assert.True((await levels.DeleteAsync(row.Id)).Result);
        Assert.False((await levels.DeleteAsync(row.Id)).Result);
    }

    [Fact]
    public async Task An_invite_code_comes_with_a_valid_card_once_made()
    {
        // Only the holder gets a record of the card; the stranger is never written as a user at
        // all.
        var (site, cardId) = await CardAsync("C2");
        var (holder, stranger) = (await UserAsync(site, "Holder"), Guid.NewGuid());
        await RecordAsync(site, holder, cardId, 30);
        var codes = _fixture.Get<IEquityCardDistributionUserCodesAppService>();

        using (_fixture.SignIn(stranger))
        {
            // A user with no card gets null rather than a code.
            Assert.Null(await codes.SelectAsync());
        }

        using var _ = _fixture.SignIn(holder);
        // The first SelectAsync gives the holder a code; a second call returns the same one.
        var code = (await codes.SelectAsync()).Code;
        Assert.Equal(code, (await codes.SelectAsync()).Code);
        // CreateAsync for a holder who already has a code hands back that code.
        Assert.Equal(code, (await codes.CreateAsync(holder)).Code);
        Assert.Equal(holder, (await _fixture.Get<IEquityCardDistributionUserCodesAdminAppService>().GetAsync(code)).UserId);
        // The stranger's earlier call left no code row behind.
        Assert.Empty(await _fixture.ListAsync<EquityCardDistributionUserCodes>(x => x.UserId == stranger));
    }

    [Fact]
    public async Task Friends_bind_to_a_holder_code_and_the_holder_sees_them_and_the_levels()
    {
        var (site, cardId) = await CardAsync("C3");
        // The holder and other both hold the card; friend and othersFriend do not.
        var (holder, friend, other) = (await UserAsync(site, "Holder"), await UserAsync(site, "Friend"), await UserAsync(site, "Other"));
        await RecordAsync(site, holder, cardId, 30);
        await RecordAsync(site, other, cardId, 30);
        var levels = _fixture.Get<IEquityCardDistributionLevelsAdminAppService>();
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // Raising the price to 299 sets the base that the level money below is taken from.
            await _fixture.Get<IEquityCardAdminAppService>().UpdateFunctionAdminAsync(cardId, new EquityCardsUpdateRequestDto { Name = "Gold", Price = 299M, Status = 1, GetType = 1 });
            // Two levels: LV.0 at sort 0 needing no distributions, and LV.1 at sort 1 needing two.
            // Each pays 10% on layer 1.
            for (var sort = 0; sort < 2; sort++)
            {
                await levels.CreateAsync(new EquityCardsDistributionLevelCreateRequestDto { SiteCode = site, Name = "LV." + sort, Sort = sort,
                    Config = new DistributionLevelConfigDto { CommissionConfigList = new() { new() { Layer = 1, Percent = 10 } }, Condition = new DistributionLevelConditionDto { DistributionCount = sort * 2 } } });
            }
        }

        using var _ = _fixture.SignIn(holder);
        var code = (await _fixture.Get<IEquityCardDistributionUserCodesAppService>().CreateAsync(holder)).Code;
        var relationships = _fixture.Get<IEquityCardDistributionUserRelationshipAppService>();
        // A code that matches no user fails the bind with a false Result.
        Assert.False((await relationships.CreateAsync(new DistributionUserRelationshipCreateRequestDto { userId = friend, siteCode = site, inviterCode = "NOSUCHCD" })).Result);
        Assert.True((await relationships.CreateAsync(new DistributionUserRelationshipCreateRequestDto { userId = friend, siteCode = site, inviterCode = code })).Result);
        // Binding other, who already holds a card, still returns true but writes no relationship
        // row.
        Assert.True((await relationships.CreateAsync(new DistributionUserRelationshipCreateRequestDto { userId = other, siteCode = site, inviterCode = code })).Result);
        Assert.Empty(await _fixture.ListAsync<EquityCardDistributionUserRelationship>(x => x.UserId == other));
        // othersFriend is bound to other's code, so a relationship exists on the site that is not
        // the holder's.
        var othersFriend = await UserAsync(site, "OthersFriend");
        using (_fixture.SignIn(other))
        {
            var otherCode = (await _fixture.Get<IEquityCardDistributionUserCodesAppService>().CreateAsync(other)).Code;
            Assert.True((await relationships.CreateAsync(new DistributionUserRelationshipCreateRequestDto { userId = othersFriend, siteCode = site, inviterCode = otherCode })).Result);
        }
        // Read as the holder, the list has only the holder's own friend.
        Assert.Equal(friend, (await relationships.SelectAsync(new EquityCardDistributionUserRelationshipDetailRequestDto { PageIndex = 1, PageSize = 10 })).Items.Single().UserId);

        // Though othersFriend was bound on the same site, this page, read while signed in as the
        // holder, has just the friend at layer 1.
        var page = await relationships.GetPageAsync(new DistributionUserRelationshipPageRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10 });
        Assert.Equal(("Friend", 1), (page.Items.Single().UserName, page.Items.Single().Layer));
        Assert.Equal(holder, (await relationships.SelectUserRelationshipAsync(friend)).Single().InviterId);
        // LV.0 comes first. Its money is the layer-1 10% of the card's price: 299 × 10% = 29.9.
        var detail = await relationships.SelectLevelDetailAsync(cardId);
        Assert.Equal(("LV.0", 29.9M), (detail.EquityCardUserLevelDetailList.First().DistributionLevelName, detail.EquityCardUserLevelDetailList.First().Money));
        // The friend holds no card and has no distribution level.
        Assert.Null(await _fixture.Get<IEquityCardDistributionUserLevelsAppService>().GetByUserIdAsync(friend));
    }

    [Fact]
    public async Task Admin_exchange_entries_of_a_site()
    {
        var (site, cardId) = await CardAsync("C4");
        var inviter = await UserAsync(site, "Inviter");
        var exchanges = _fixture.Get<IEquityCardExchangeAdminAppService>();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // An exchange entry naming the card, an inviter who exists and a paid amount of 199.
        Assert.True((await exchanges.AddEquityCardExchangeFunctionAsync(new EquityCardExchangeCreateDto
            { SiteCode = site, Mobile = "13900000009", UserName = "Dan", EquityCardId = cardId, InviterId = inviter, BuyDate = DateTime.Today, PayAmount = 199M })).Result);
        var id = (await _fixture.ListAsync<EquityCardExchange>(x => x.SiteCode == site)).Single().Id;

        // The mobile and amount are changed to 13900000008 and 189; the same update for an unknown
        // id returns false.
        Assert.True((await exchanges.UpdateEquityCardExchangeFunctionAsync(id, new EquityCardExchangeUpdateDto
            { Mobile = "13900000008", UserName = "Dan", EquityCardId = cardId, InviterId = inviter, BuyDate = DateTime.Today, PayAmount = 189M })).Result);
        Assert.False((await exchanges.UpdateEquityCardExchangeFunctionAsync(Guid.NewGuid(), new EquityCardExchangeUpdateDto { Mobile = "1" })).Result);
        var info = await exchanges.GetEquityCardExchangeInfoFunctionAsync(id);
        // The info view adds the card's and inviter's names to the row, and a new entry's status
        // is UnEnable.
        Assert.Equal(("Gold", "Inviter", 189M, EquityCardExchangeStatus.UnEnable), (info.EquityCardName, info.InviterName, info.PayAmount, info.Status));
        // The keyword matches the mobile, here the changed one.
        var page = await exchanges.GetEquityCardExchangePageFunctionAsync(new EquityCardExchangePageRequestDto { SiteCode = site, Keyword = "13900000008", PageIndex = 1, PageSize = 10 });
        Assert.Equal("13900000008", page.Items.Single().Mobile);
        // A site code with no site and a real site with no entries both give empty pages, as does
        // the export page for the latter.
        Assert.Empty((await exchanges.GetEquityCardExchangePageFunctionAsync(new EquityCardExchangePageRequestDto { SiteCode = "nosite", PageIndex = 1, PageSize = 10 })).Items);
        var otherSite = await _fixture.CreateSiteAsync();
        Assert.Empty((await exchanges.GetEquityCardExchangePageFunctionAsync(new EquityCardExchangePageRequestDto { SiteCode = otherSite, PageIndex = 1, PageSize = 10 })).Items);
        Assert.Empty((await exchanges.GetEquityCardExchangePageExportFunctionAsync(new EquityCardExchangeExportRequestDto { SiteCode = otherSite, PageIndex = 1, PageSize = 10 })).Items);
        // The full export returns a JsonResult.
        Assert.IsType<JsonResult>(await exchanges.EquityCardExchangeExportFunctionAsync(new EquityCardExchangeExportRequestDto { SiteCode = site }));
        // The second delete of the same id returns false, and no entry of the site is left.
        Assert.True((await exchanges.DeleteEquityCardExchangeFunctionAsync(id)).Result);
        Assert.False((await exchanges.DeleteEquityCardExchangeFunctionAsync(id)).Result);
        Assert.Empty(await _fixture.ListAsync<EquityCardExchange>(x => x.SiteCode == site));
    }

    [Fact]
    public async Task Purchase_records_for_the_holder_and_the_admin()
    {
        var (site, cardId) = await CardAsync("C5");
        var holder = await UserAsync(site, "Holder");
        var recordId = await RecordAsync(site, holder, cardId, 30);
        var records = _fixture.Get<IEquityCardRecordsAppService>();
        var admin = _fixture.Get<IEquityCardRecordAdminAppService>();

        using var _ = _fixture.SignIn(holder);
        // While signed in as the holder, a record for another user id is refused with a false
        // Result.
        Assert.False((await records.CreateEquityCardRecordsFunctionAsync(new EquityCardRecordsCreateDto { SiteCode = site, UserId = Guid.NewGuid(), EquityCardId = cardId })).Result);
        // The latest record of the card is the one RecordAsync made, with its Config JSON string
        // parsed into AdditionalInformation "form".
        var latest = await records.GetLatestRecordFunctionAsync(new EquityCardRecordsLatestRequestDto { SiteCode = site, EquityCardId = cardId });
        Assert.Equal((recordId, "form"), (latest.Id, latest.Config.AdditionalInformation));
        // 7 is cast to the update type; that update is refused with a false Result.
        Assert.False((await records.UpdateEquityCardRecordsFunctionAsync(new EquityCardRecordsUpdateDto { RecordId = recordId, UpdateType = (EquityCardRecordsUpdateType)7 })).Result);
        // A Payment update replaces the record's Config, read back as "new".
        Assert.True((await records.UpdateEquityCardRecordsFunctionAsync(new EquityCardRecordsUpdateDto
            { RecordId = recordId, UpdateType = EquityCardRecordsUpdateType.Payment, Config = new EquityCardConfigDto { AdditionalInformation = "new" } })).Result);
        Assert.Equal("new", (await records.GetEquityCardRecordFunctionAsync(recordId)).Config.AdditionalInformation);

        // The admin page filters by the site's id, so the id is read from the Sites row with the
        // test's code.
        var siteId = (await _fixture.ListAsync<Sites>(x => x.Code == site)).Single().Id;
        var page = await admin.GetPageFunctionAdminAsync(new EquityCardRecordsPageRequestDto { SiteId = siteId, PageIndex = 1, PageSize = 10 });
        // The row carries the card's name and the status name the service gives this record.
        Assert.Equal(("Gold", "已购买"), (page.Items.Single().EquityCardName, page.Items.Single().StatusName));
        Assert.Empty((await admin.GetPageFunctionAdminAsync(new EquityCardRecordsPageRequestDto { SiteId = Guid.NewGuid(), PageIndex = 1, PageSize = 10 })).Items);
        Assert.Equal(recordId, (await admin.GetEquityCardRecordFunctionAsync(recordId)).Id);
    }

    [Fact]
    public async Task The_insured_card_price_follows_age_plan_and_benefit()
    {
        var (_, cardId) = await CardAsync("C6");
        var records = _fixture.Get<IEquityCardRecordsAppService>();
        // The birth year is this year minus 25, so the age in the form stays the same whichever
        // year the test runs. The two forms differ only in the character passed in.
        string Form(char sexDigit) => "{\"name\":\"Li\",\"cardNum\":\"110101" + (DateTime.Now.Year - 25) + "0101" + "00" + sexDigit + "X\",\"mobile\":\"13800000002\",\"ensurePlan\":1,\"isSocial\":1,\"benefit\":1}";

        using var _ = _fixture.SignIn(Guid.NewGuid());
        // The same card and the same plan, social-insurance and benefit fields go to both calls;
        // only the one digit changes.
        var woman = await records.EquityCardPriceCalculateFunctionAsync(new EquityCardPriceCalculateDto { EquityCardId = cardId, IsSignatureImgEmpty = true, Config = new EquityCardConfigDto { AdditionalInformation = Form('2') } });
        var man = await records.EquityCardPriceCalculateFunctionAsync(new EquityCardPriceCalculateDto { EquityCardId = cardId, IsSignatureImgEmpty = true, Config = new EquityCardConfigDto { AdditionalInformation = Form('1') } });
        Assert.Equal((674M, 0M), (woman.CalculatePrice, man.CalculatePrice));
    }

    [Fact]
    public async Task A_card_bought_unpaid_is_cancelled_and_a_paid_one_activates_the_holder()
    {
        // The only test that keeps CardAsync's default code.
        var (site, cardId) = await CardAsync();
        var holder = await UserAsync(site, "Holder");
        // An application whose code equals the site's; the order below passes its id as AppId.
        var application = new Applications(Guid.NewGuid()) { Code = site };
        await _fixture.InsertAsync(application);
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // The site's only distribution level, with an empty config; after activation the
            // holder is found to have a level.
            await _fixture.Get<IEquityCardDistributionLevelsAdminAppService>().CreateAsync(new EquityCardsDistributionLevelCreateRequestDto { SiteCode = site, Name = "LV.0", Config = new DistributionLevelConfigDto() });
        }

        // The order call is given an HttpContext so that the status it leaves on the response can
        // be read.
        var accessor = _fixture.Get<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext();
        using var _ = _fixture.SignIn(holder);
        var records = _fixture.Get<IEquityCardRecordsAppService>();
        var paid = await records.CreateOrderFunctionAsync(new EquityCardOrderCreateDto { SiteCode = site, EquityCardId = cardId, AppId = application.Id, UserId = holder, UserName = "Holder" });
        // Placing the order gives no AppId back and leaves status 401 on the response.
        Assert.Equal((null, 401), (paid.AppId, accessor.HttpContext.Response.StatusCode));
        // Cleared so that later calls in this test run without that context.
        accessor.HttpContext = null;
        var order = (await _fixture.ListAsync<Orders>(x => x.SiteCode == site)).Single();
        // The order is still written, as canceled, with the card's price of 199 as its total.
        Assert.Equal((OrderStatus.Canceled, 199M), (order.Status, order.TotalPayMoney));
        Assert.Equal("Gold", (await _fixture.ListAsync<OrderGoods>(x => x.OrderId == order.Id)).Single().GoodsName);

        // A record ending now, tied to the order by its number.
        var recordId = await RecordAsync(site, holder, cardId, 0, order.No);
        await records.RegisterYjyFunctionAsync(recordId);
        Assert.Empty(await _fixture.ListAsync<EquityCardUserStatisticsInfo>(x => x.UserId == holder));
        // While the order is canceled, registering writes no statistics and the record still ends
        // within a day.
        Assert.True((await records.SelectFunctionAsync(recordId)).ValidityEndTime < DateTime.Now.AddDays(1));
        // Marking the order finished is what lets the second registration take effect.
        order.Status = OrderStatus.Finish;
        await _fixture.UpdateAsync(order);
        await records.RegisterYjyFunctionAsync(recordId);

        // After that registration the record runs more than 360 days ahead, both in the stored row
        // and through SelectFunctionAsync.
        Assert.True((await _fixture.ListAsync<EquityCardRecords>(x => x.Id == recordId)).Single().ValidityEndTime > DateTime.Now.AddDays(360));
        Assert.True((await records.SelectFunctionAsync(recordId)).ValidityEndTime > DateTime.Now.AddDays(360));
        // Activation also gives the holder an invite code, one statistics row for this card and a
        // distribution level. The settlement for this order and record returns a result.
        Assert.Single(await _fixture.ListAsync<EquityCardDistributionUserCodes>(x => x.UserId == holder));
        Assert.Single(await _fixture.ListAsync<EquityCardUserStatisticsInfo>(x => x.UserId == holder && x.EquityCardId == cardId));
        Assert.NotNull(await _fixture.Get<IEquityCardDistributionUserLevelsAppService>().GetByUserIdAsync(holder));
        Assert.NotNull(await _fixture.Get<IEquityCardsDistributionAppService>().DistributionCapitalCalAsync(holder, order.No, recordId, site));
    }
}
