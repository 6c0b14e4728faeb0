/*
 * Exercises the shop's salesperson features through three services resolved for each test class
 * instance. One is the app service a user calls to become a salesperson; the others are admin
 * services for records, teams and performance, and for distribution levels. Every test makes its
 * own site and users, so tests sharing the fixture's database keep to their own rows. A
 * salesperson record only comes into being through SalespersonAsync, and the admin calls that
 * follow take that record's id. Lookups of unknown ids or site codes are expected to throw
 * DataNotExistsErrorException rather than return empty results.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Distribution;
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Distribution.Dto.Admin;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.User.Enum;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// The admin's salespeople, their teams and performance, and the distribution levels; becoming a salesperson.
/// </summary>
[Collection(nameof(ShopCollection))]
public class DistributionAdminAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IDistributionAdminAppService _admin;
    private readonly IDistributionAppService _app;
    private readonly IDistributionLevelsAdminAppService _levels;

    public DistributionAdminAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _admin = fixture.Get<IDistributionAdminAppService>();
        _app = fixture.Get<IDistributionAppService>();
        _levels = fixture.Get<IDistributionLevelsAdminAppService>();
    }

    /// <summary>A shop user with a phone number of their own.</summary>
    private async Task<(Guid Id, string Phone)> UserAsync(string name)
    {
        // A phone is '139' plus a number from 10000000 to 99999998, eleven digits in all, for
        // example 13912345678. The inviter updates below find users by this phone.
        var (id, phone) = (Guid.NewGuid(), "139" + Random.Shared.Next(10000000, 99999999));
        await _fixture.InsertAsync(new Domain.Users.Users(id) { Name = name, PhoneNumber = phone });
        return (id, phone);
    }

    /// <summary>The user becomes a salesperson of the site through the app; their salesperson record's id.</summary>
    private async Task<Guid> SalespersonAsync(string site, Guid userId)
    {
        // This sign-in covers only the create call and ends before the record is read back.
        using (_fixture.SignIn(userId))
        {
            Assert.True((await _app.CreateAsync(new DistributionGroupUserCreateRequestDto { SiteCode = site })).Result);
        }

        // Single holds because the service refuses a second record for the same user, as the next
        // test shows.
        return (await _fixture.ListAsync<DistributionUserGroups>(x => x.UserId == userId)).Single().Id;
    }

    [Fact]
    public async Task Become_a_salesperson_once_and_see_my_record()
    {
        var site = await _fixture.CreateSiteAsync();
        var (userId, _) = await UserAsync("王五");
        await SalespersonAsync(site, userId);

        using var _ = _fixture.SignIn(userId);
        // A second application by the same user returns Result false.
        Assert.False((await _app.CreateAsync(new DistributionGroupUserCreateRequestDto { SiteCode = site })).Result);
        var mine = await _app.SelectAsync();
        Assert.Equal(("王五", DistributionUserStatus.Enabled, DistributionUserReviewStatus.Pending), (mine.Name, mine.Status, mine.ReviewStatus));
        using var __ = _fixture.SignIn(Guid.NewGuid());
        // A signed-in user with no record gets a result whose Id is Guid.Empty, rather than null
        // or an exception.
        Assert.Equal(Guid.Empty, (await _app.SelectAsync()).Id);
    }

    [Fact]
    public async Task Admin_lists_reviews_and_moves_a_salesperson()
    {
        var site = await _fixture.CreateSiteAsync();
        var (rootId, rootPhone) = await UserAsync("甲");
        var (inviterId, inviterPhone) = await UserAsync("乙");
        var (userId, _) = await UserAsync("丙");
        // The admin calls are made as an unknown signed-in user; SalespersonAsync switches to each
        // salesperson only around their own create.
        using var _ = _fixture.SignIn(Guid.NewGuid());
        var inviterRecord = await SalespersonAsync(site, inviterId);
        var record = await SalespersonAsync(site, userId);
        await _admin.CreateAsync(new DistributionGroupCreateRequestDto { SiteCode = site, Name = "一组", Status = Status.Enabled });
        var groupId = (await _fixture.ListAsync<DistributionGroups>(x => x.SiteCode == site)).Single().Id;
        // Giving the inviter the root's phone forms a chain in which root invites inviter and
        // inviter invites the user. RootInviterId is checked against this chain below.
        Assert.True((await _admin.UpdateAsync(new DistributionGroupsUserUpdateDto { Id = inviterRecord, InviterPhone = rootPhone })).Result);

        // An inviter phone with no user behind it and a group id with no group are each rejected
        // with DataNotExistsErrorException.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _admin.UpdateAsync(new DistributionGroupsUserUpdateDto { Id = record, InviterPhone = "100" }));
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _admin.UpdateAsync(new DistributionGroupsUserUpdateDto { Id = record, GroupId = Guid.NewGuid() }));
        // One update sets inviter, team and review state together, while the status is changed
        // through its own call.
        await _admin.UpdateAsync(new DistributionGroupsUserUpdateDto { Id = record, InviterPhone = inviterPhone, GroupId = groupId, ReviewStatus = DistributionUserReviewStatus.Approved });
        await _admin.UpdateStatusAsync(new DistributionGroupsUserUpdateStatusDto { Id = record, Status = DistributionUserStatus.Disabled });

        var detail = await _admin.SelectAsync(record);
        // RootInviterId resolves to the root, the inviter's own inviter, while InviterId stays the
        // direct inviter.
        Assert.Equal((inviterId, rootId, inviterPhone, "一组", DistributionUserReviewStatus.Approved, DistributionUserStatus.Disabled),
            (detail.InviterId.Value, detail.RootInviterId.Value, detail.InviterPhone, detail.GroupName, detail.ReviewStatus, detail.Status));
        await _admin.UpdateReviewStatusAsync(new DistributionGroupsUserUpdateReviewStatusDto { Id = record, ReviewStatus = DistributionUserReviewStatus.Rejected });
        // Filtering by team name returns only the user placed in that team, and the row shows the
        // rejection just made.
        var page = await _admin.GetDistributionGroupsUserPageAsync(new DistributionGroupsUserPageRequestDto { SiteCode = site, GroupName = "一组", PageIndex = 0, PageSize = 5 });
        Assert.Equal((1, "丙", DistributionUserReviewStatus.Rejected), (page.TotalCount, page.Items.Single().Name, page.Items.Single().ReviewStatus));
        // Without the team filter, both salespeople of the site count toward TotalCount.
        Assert.Equal(2, (await _admin.GetDistributionGroupsUserPageAsync(new DistributionGroupsUserPageRequestDto { SiteCode = site, PageIndex = 1, PageSize = 5 })).TotalCount);
        // A site code with no site throws rather than returning an empty page.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _admin.GetDistributionGroupsUserPageAsync(new DistributionGroupsUserPageRequestDto { SiteCode = "nosite", PageSize = 5 }));
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _admin.SelectAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Teams_are_unique_per_site_and_kept_while_in_use()
    {
        var site = await _fixture.CreateSiteAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        Assert.True((await _admin.CreateAsync(new DistributionGroupCreateRequestDto { SiteCode = site, Name = "Team A", Sort = 1 })).Result);
        await _admin.CreateAsync(new DistributionGroupCreateRequestDto { SiteCode = site, Name = "Team B", Sort = 2 });
        // Team names are unique within a site, so a second 'Team A' on the same site throws
        // DataAlreadyExistsErrorException.
        await Assert.ThrowsAsync<DataAlreadyExistsErrorException>(() => _admin.CreateAsync(new DistributionGroupCreateRequestDto { SiteCode = site, Name = "Team A" }));

        var page = await _admin.GetDistributionGroupsPageAsync(new DistributionGroupsPageRequestDto { SiteCode = site, Keyword = "Team", PageIndex = 1, PageSize = 10 });
        // Rows come back by Sort from high to low, so Team B (Sort 2) comes before Team A (Sort
        // 1). The keyword matches both names.
        Assert.Equal(new[] { "Team B", "Team A" }, page.Items.Select(x => x.Name));
        var (teamB, teamA) = (page.Items[0].GroupId, page.Items[1].GroupId);
        // Renaming follows the same uniqueness rule: taking Team A's name throws, while a free
        // name is accepted.
        await Assert.ThrowsAsync<DataAlreadyExistsErrorException>(() => _admin.UpdateDistributionGroupsAsync(teamB, new DistributionGroupsUpdateRequestDto { Name = "Team A" }));
        await _admin.UpdateDistributionGroupsAsync(teamB, new DistributionGroupsUpdateRequestDto { Name = "Team C" });

        var (userId, _) = await UserAsync("丁");
        var record = await SalespersonAsync(site, userId);
        await _admin.UpdateAsync(new DistributionGroupsUserUpdateDto { Id = record, GroupId = teamA });
        // A team with a salesperson in it can't be deleted (InUseErrorException), but the empty
        // one, now named Team C, can.
        await Assert.ThrowsAsync<InUseErrorException>(() => _admin.DeleteDistributionGroupsAsync(teamA));
        await _admin.DeleteDistributionGroupsAsync(teamB);
        Assert.Equal(new[] { "Team A" }, (await _fixture.ListAsync<DistributionGroups>(x => x.SiteCode == site)).Select(x => x.Name));
        // Deleting a team id that no longer exists throws.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _admin.DeleteDistributionGroupsAsync(teamB));
    }

    [Fact]
    public async Task Performance_page_detail_and_xlsx_export()
    {
        var site = await _fixture.CreateSiteAsync();
        var (userId, phone) = await UserAsync("戊");
        var (otherId, _) = await UserAsync("己");
        using var _ = _fixture.SignIn(Guid.NewGuid());
        var record = await SalespersonAsync(site, userId);
        var other = await SalespersonAsync(site, otherId);
        // Statistics are keyed by user id and inserted only for the first salesperson, so the
        // second salesperson has none.
        var stats = new DistributionUserStatisticsInfo { UserId = userId, CalculableTotalIncome = 12.5M, TotalIncome = 20M, TotalWithdraw = 3M };
        await _fixture.InsertAsync(stats);

        var page = await _admin.GetDistributionUserStatiticsInfoPageAsync(new DistributionUserStatiticsInfoPageRequestDto { SiteCode = site, Name = "戊", PageIndex = 1, PageSize = 10 });
        Assert.Equal((1, 12.5M), (page.TotalCount, page.Items.Single().CalculableTotalIncome));
        // SelectStatisticsAsync takes the salesperson record's id but returns the statistics row
        // of that record's user.
        var detail = await _admin.SelectStatisticsAsync(record);
        Assert.Equal((stats.Id, 20M, 3M), (detail.Id, detail.TotalIncome, detail.TotalWithdraw));
        // With no statistics row for that salesperson's user, the detail throws.
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _admin.SelectStatisticsAsync(other));

        // The export is asked for page 3 of size 1, which would be empty as a page. The sheet
        // still holds the one matching row, so the paging given does not cut the export down.
        var file = Assert.IsType<FileContentResult>(await _admin.DistributionUserStatisticsExportAsync(new DistributionUserStatiticsInfoPageRequestDto { SiteCode = site, Name = "戊", PageIndex = 3, PageSize = 1 }));
        Assert.EndsWith(".xlsx", file.FileDownloadName);
        using var workbook = new ExcelPackage(new MemoryStream(file.FileContents));
        var sheet = workbook.Workbook.Worksheets["分销员业绩统计数据"];
        // Row 1 holds the seven column headers in this order, and each data row starts with name
        // and phone.
        Assert.Equal(new object[] { "昵称", "手机号", "团队", "总邀请人数", "成功邀请人数", "总转化人数", "累计佣金" }, Enumerable.Range(1, 7).Select(c => sheet.Cells[1, c].Value));
        Assert.Equal(new object[] { "戊", phone }, new[] { sheet.Cells[2, 1].Value, sheet.Cells[2, 2].Value });
        // An empty row 3 shows that the name filter left exactly one data row.
        Assert.Null(sheet.Cells[3, 1].Value);
    }

    [Fact]
    public async Task Levels_keep_one_default_per_site_and_their_rules()
    {
        var (site, otherSite) = (await _fixture.CreateSiteAsync(), await _fixture.CreateSiteAsync());
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // A default level on another site checks that marking a new default clears the flag only
        // within the same site.
        await _levels.CreateDistributionLevelAsync(new CreateDistributionLevelRequestDto { SiteCode = otherSite, Name = "Other", IsDefault = true });
        Assert.True((await _levels.CreateDistributionLevelAsync(new CreateDistributionLevelRequestDto { SiteCode = site, Name = "Gold", IsDefault = true, Sort = 2, Config = new { FirstRatio = 0.1 } })).Result);
        // Silver is made default after Gold, so Gold loses its default flag and one default
        // remains on the site.
        await _levels.CreateDistributionLevelAsync(new CreateDistributionLevelRequestDto { SiteCode = site, Name = "Silver", IsDefault = true, Sort = 1 });

        var page = await _levels.GetDistributionLevelPageAsync(new GetDistributionLevelPageRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10 });
        // Gold (Sort 2) is listed before Silver (Sort 1): Sort again runs from high to low.
        Assert.Equal(new[] { ("Gold", false), ("Silver", true) }, page.Items.Select(x => (x.Name, x.IsDefault)));
        Assert.True((await _fixture.ListAsync<DistributionLevels>(x => x.SiteCode == otherSite)).Single().IsDefault);
        var gold = page.Items[0].Id;
        // A Config given as an anonymous object comes back as a JObject, so its fields are read by
        // name.
        Assert.Equal(0.1, ((JObject)(await _levels.GetDistributionLevelAsync(gold)).Config)["FirstRatio"].Value<double>());

        // Making Gold default again clears Silver's flag, as checked below.
        await _levels.UpdateDistributionLevelAsync(gold, new UpdateDistributionLevelRequestDto { Name = "Gold+", IsDefault = true, Config = new { FirstRatio = 0.2 } });
        await _levels.UpdateDistributionLevelStatusAsync(gold, new UpdateDistributionLevelStatusRequestDto { Status = Status.Disabled });
        var updated = await _levels.GetDistributionLevelAsync(gold);
        Assert.Equal(("Gold+", true, Status.Disabled), (updated.Name, updated.IsDefault, updated.Status));
        Assert.False((await _fixture.ListAsync<DistributionLevels>(x => x.Name == "Silver" && x.SiteCode == site)).Single().IsDefault);

        // Once deleted, the level can be neither read nor deleted again; both calls throw.
        await _levels.DeleteDistributionLevelAsync(gold);
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _levels.GetDistributionLevelAsync(gold));
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _levels.DeleteDistributionLevelAsync(gold));
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => _levels.GetDistributionLevelPageAsync(new GetDistributionLevelPageRequestDto { SiteCode = "nosite", PageSize = 5 }));
    }
}
