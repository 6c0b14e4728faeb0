/*
 * Tests the lottery-game services through the admin and player interfaces taken from the shared
 * fixture. Each test makes its own site. Games come from one template built by Game and are
 * created by CreateAsync, which finds the new row again by name. Names carry the site code
 * wherever an admin page query must not meet other tests' games. The signed-in user decides whose
 * records and remaining plays the player service reports.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Lottery games of the admin and the player. The admin's page is not kept apart by site, so it is searched by a name of
/// the test's own.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ProbabilityGamesAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IProbabilityGamesAdminAppService _admin;

    public ProbabilityGamesAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _admin = fixture.Get<IProbabilityGamesAdminAppService>();
    }

    /// <summary>
    /// startDays and endDays shift the dates from now, so (-1, 1) makes a running game and (5, 6)
    /// one not yet started. The two prizes' rates are 70 and 30, adding up to 100, and a player may
    /// join 3 times a day.
    /// </summary>
    private static CreateProbabilityGamesRequestDto Game(string site, string name, int startDays, int endDays) => new()
    {
        SiteCode = site, Name = name, Code = "wheel", Type = 1, DeductionPointCount = 10, StartDate = DateTime.Now.AddDays(startDays), EndDate = DateTime.Now.AddDays(endDays),
        JoinType = ProbabilityGamesJoinType.Day, JoinLimitTime = 3, Config = new ProbabilityGamesConfigDto { ["bg"] = "red" },
        ProbabilityGamePrizes = new()
        {
            new ProbabilityGamePrizeRequestDto { Name = "谢谢参与", Type = PrizeType.谢谢参与, Rate = 70M },
            new ProbabilityGamePrizeRequestDto { Name = "100积分", Type = PrizeType.积分, PointCount = 100, Count = 10, Rate = 30M }
        }
    };

    /// <summary>
    /// Creates the game as a random admin and asserts success. It returns the game's Id by looking
    /// it up by name, which must match exactly one row, so callers pass unique names.
    /// </summary>
    private async Task<Guid> CreateAsync(CreateProbabilityGamesRequestDto request)
    {
        using var _ = _fixture.SignIn(Guid.NewGuid());
        Assert.True((await _admin.CreateProbabilityGamesAsync(request)).Result);
        return (await _fixture.ListAsync<ProbabilityGames>(x => x.Name == request.Name)).Single().Id;
    }

    [Fact]
    public async Task Admin_creates_games_only_with_a_losing_and_a_winning_prize_adding_up_to_100()
    {
        var site = await _fixture.CreateSiteAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Each variant breaks one rule: no losing prize, rates adding up to 90 (70 + 20), or a
        // join limit of 0. The fourth variant names a site that does not exist.
        var noLoser = Game(site, "无谢谢参与", 1, 2);
        noLoser.ProbabilityGamePrizes.RemoveAt(0);
        var badRates = Game(site, "概率不足", 1, 2);
        badRates.ProbabilityGamePrizes[1].Rate = 20M;
        var noLimit = Game(site, "无限次", 1, 2);
        noLimit.JoinLimitTime = 0;

        foreach (var refused in new[] { noLoser, badRates, noLimit, Game("nope", "无站点", 1, 2) })
        {
            Assert.False((await _admin.CreateProbabilityGamesAsync(refused)).Result);
        }
        // No row may exist for the site afterwards, so a refused request stores nothing.
        Assert.Empty(await _fixture.ListAsync<ProbabilityGames>(x => x.SiteCode == site));
    }

    [Fact]
    public async Task Admin_updates_a_game_only_before_it_starts_pages_reads_and_revokes_a_running_one()
    {
        var site = await _fixture.CreateSiteAsync();
        var running = await CreateAsync(Game(site, "进行-" + site, -1, 1));
        var coming = await CreateAsync(Game(site, "将来-" + site, 5, 6));
        using var _ = _fixture.SignIn(Guid.NewGuid());
        var update = Game(site, "将来2-" + site, 5, 6);

        Assert.False((await _admin.UpdateProbabilityGamesAsync(running, update)).Result);
        Assert.True((await _admin.UpdateProbabilityGamesAsync(coming, update)).Result);
        // The keyword is the site code, which only this test's names contain. The not-started
        // filter leaves out the running game, so the renamed game is the single item.
        var page = await _admin.GetProbabilityGamesPageAsync(new GetProbabilityGamesPageRequestDto { SiteCode = site, Keyword = site, ProbabilityGamesType = ProbabilityGamesType.未开始, PageIndex = 1, PageSize = 10 });
        Assert.Equal("将来2-" + site, Assert.Single(page.Items).Name);
        var detail = await _admin.GetProbabilityGamesAsync(coming);
        Assert.Equal(("red", 30M), (detail.Config["bg"].ToString(), detail.ProbabilityGamePrizes.OfType<GamePrizesDto>().Single(x => x.Type == PrizeType.积分).Rate));
        Assert.Equal(2, (await _admin.GetProbabilityGamePrizesAsync(coming)).Count);

        // Revoking works only on a running game. The future game is refused, and the running one
        // ends with status 撤销.
        Assert.False((await _admin.UpdateProbabilityGamesStatusAsync(coming)).Result);
        Assert.True((await _admin.UpdateProbabilityGamesStatusAsync(running)).Result);
        Assert.Equal(Status.撤销, (await _fixture.ListAsync<ProbabilityGames>(x => x.Id == running)).Single().Status);
    }

    [Fact]
    public async Task Player_sees_a_running_game_with_masked_winners_and_plays_left_and_the_running_games_of_a_site()
    {
        var site = await _fixture.CreateSiteAsync();
        var winner = new Domain.Users.Users(Guid.NewGuid()) { Name = "测试", PhoneNumber = "13800000002" };
        await _fixture.InsertAsync(winner);
        var running = await CreateAsync(Game(site, "进行-" + site, -1, 1));
        var me = Guid.NewGuid();
        // One play by me today uses one of the 3 daily plays, so RemainderCount is 3 - 1 = 2.
        await _fixture.InsertAsync(new ProbabilityGameRecords { GameId = running, UserId = me, PrizeName = "谢谢参与", CreateDate = DateTime.Now });
        var player = _fixture.Get<IProbabilityGamesAppService>();
        using var _ = _fixture.SignIn(me);

        var game = await player.GetProbabilityGamesAsync(running);

        // The player view masks the phone number, keeping its first three and last four digits.
        Assert.Equal((2, "138****0002"), (game.RemainderCount, Assert.Single(game.ProbabilityGameRecords).UserMobile));
        Assert.All(game.ProbabilityGamePrizes, x => Assert.IsNotType<GamePrizesDto>(x));
        Assert.Equal(running, Assert.Single((await player.GetInProgressProbabilityGamesAsync(new GetInProgressProbabilityGamesRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10 })).Items).Id);
        // me has one losing record, yet the list is empty, so the user's records page lists only
        // wins.
        Assert.Empty((await player.GetProbabilityGamesUserRecordsAsync(new GetProbabilityGamesUserRecordsRequestDto { PageIndex = 1, PageSize = 10 })).Items);
        using (_fixture.SignIn(winner.Id))
        {
            Assert.Equal("100积分", Assert.Single((await player.GetProbabilityGamesUserRecordsAsync(new GetProbabilityGamesUserRecordsRequestDto { PageIndex = 1, PageSize = 10 })).Items).PrizeName);
        }

        // Filtered to this game's wins, the admin page shows the winner's number in full.
        var records = await _admin.GetProbabilityGameRecordsPageAsync(new GetProbabilityGameRecordsPageRequestDto { SiteCode = site, ProbabilityGameId = running, IsWin = IsWin.是, PageIndex = 1, PageSize = 10 });
        Assert.Equal("13800000002", Assert.Single(records.Items).UserMobile);
        await _admin.UpdateProbabilityGamesStatusAsync(running);
        // After revoking, the player lookup does not throw; it returns a game with no Name.
        Assert.Null((await player.GetProbabilityGamesAsync(running)).Name);
    }
}
