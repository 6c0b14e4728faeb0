/*
 * Checks daily sign-in against rules set through the admin service. RulesAsync makes a fresh site,
 * replaces the rules and checks how they are listed, and each test then signs in a new user there.
 * Earlier days are set up by inserting SignIn rows dated back, so a streak or a missed day exists
 * without waiting. Cards won by signing in are what a supplement sign-in spends.
 */
using QuaviNia.XTime.Shop.Config;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Service;
using QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Daily sign-in with the admin's rules: prizes by streak, status, the month, and supplementing a missed day.
/// </summary>
[Collection(nameof(ShopCollection))]
public class ShopSignInAppServiceTests
{
    private readonly ShopFixture _fixture;

    public ShopSignInAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Sort follows Days, so the rules list in streak order; each rule gives a single prize.
    /// </summary>
    private static SignInRules Rule(string name, int days, bool isLoop, SignInPrizeType prize, int count) => new()
    {
        Name = name, Days = days, IsLoop = isLoop, Sort = days,
        SignInPrizeConfig = new SignInPrizeConfig { SignInPrizes = { new SignInPrizeItem { Prize = prize, Count = count } } }
    };

    /// <summary>The rules (they are the shop's, every site's) replaced by the admin: 10 points a day, 2 cards after 2 days.</summary>
    private async Task<string> RulesAsync()
    {
        var site = await _fixture.CreateSiteAsync();
        var rules = _fixture.Get<IShopSignInRulesAdminAppService>();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // An empty rule list is refused.
        Assert.False((await rules.SignInRulesAsync(new SignInRulesRequestDto { SiteCode = site, SignInRules = new() })).Result);
        Assert.True((await rules.SignInRulesAsync(new SignInRulesRequestDto { SiteCode = site, SignInRules = new()
            { Rule("daily", 1, true, SignInPrizeType.Points, 10), Rule("two days", 2, false, SignInPrizeType.SupplementCard, 2) } })).Result);
        var listed = await rules.GetSignInRulesAsync(site);
        // The rules come back in Sort order, daily first, each with its prize count.
        Assert.Equal(new[] { ("daily", 10), ("two days", 2) }, listed.Select(x => (x.Name, x.SignInPrizeConfig.SignInPrizes.Single().Count)));
        // An unknown site has no rules.
        Assert.Empty(await rules.GetSignInRulesAsync("nosite"));
        return site;
    }

    [Fact]
    public async Task Sign_in_once_a_day_for_the_rules_prizes()
    {
        var site = await RulesAsync();
        var (userId, signIn) = (Guid.NewGuid(), _fixture.Get<IShopSignInAppService>());
        // A sign-in dated yesterday makes today the second day of a streak.
        await _fixture.InsertAsync(new Shop.SignIn { SiteCode = site, UserId = userId, Type = SignInType.NormalSign, CreateTime = DateTime.Now.AddDays(-1) });

        using var _ = _fixture.SignIn(userId);
        var prizes = await signIn.ShopSignInAsync(new ShopSignInRequestDto { SiteCode = site });
        // Day 2 earns the daily 10 points and the two-day rule's 2 cards, which are returned as
        // two prizes of 1 card each.
        Assert.Equal(new[] { (SignInPrizeType.Points, 10), (SignInPrizeType.SupplementCard, 1), (SignInPrizeType.SupplementCard, 1) }, prizes.Select(x => (x.PrizeType, x.Count)));
        // A second sign-in on the same day earns nothing, and so does one at an unknown site.
        Assert.Empty(await signIn.ShopSignInAsync(new ShopSignInRequestDto { SiteCode = site }));
        Assert.Empty(await signIn.ShopSignInAsync(new ShopSignInRequestDto { SiteCode = "nosite" }));

        var info = await signIn.GetSignInfoAsync();
        // The user now has 2 cards, a streak of 2, a sign-in for today, and sees both rules.
        Assert.Equal((2, 2, true, 2), (info.SupplementCards, info.ContinueCount, info.IsSign, info.SignInRules.Count));
    }

    [Fact]
    public async Task A_card_supplements_a_missed_past_day_once()
    {
        var site = await RulesAsync();
        var (userId, signIn) = (Guid.NewGuid(), _fixture.Get<IShopSignInAppService>());
        using var _ = _fixture.SignIn(userId);
        var missed = DateTime.Now.AddDays(-3);
        // Before the user has signed in or won any card, the missed day is refused.
        Assert.False((await signIn.SupplementSignInAsync(new SupplementSignInRequestDto { SiteCode = site, SignTime = missed })).Result);

        await _fixture.InsertAsync(new Shop.SignIn { SiteCode = site, UserId = userId, Type = SignInType.NormalSign, CreateTime = DateTime.Now.AddDays(-1) });
        // Signing in today on a two-day streak wins the 2 cards.
        await signIn.ShopSignInAsync(new ShopSignInRequestDto { SiteCode = site });
        // Neither today nor tomorrow can be supplemented.
        Assert.False((await signIn.SupplementSignInAsync(new SupplementSignInRequestDto { SiteCode = site, SignTime = DateTime.Now })).Result);
        Assert.False((await signIn.SupplementSignInAsync(new SupplementSignInRequestDto { SiteCode = site, SignTime = DateTime.Now.AddDays(1) })).Result);
        // The missed day three days back is supplemented once, and a second try is refused.
        Assert.True((await signIn.SupplementSignInAsync(new SupplementSignInRequestDto { SiteCode = site, SignTime = missed })).Result);
        Assert.False((await signIn.SupplementSignInAsync(new SupplementSignInRequestDto { SiteCode = site, SignTime = missed })).Result);

        var month = await signIn.GetMonthSignInAsync(new GetMonthSignInRequestDto { SiteCode = site, SignTime = missed });
        // The month lists that day by its yyyy-MM-dd date as a supplement sign-in.
        Assert.Contains(month, x => x.SignTime == missed.ToString("yyyy-MM-dd") && x.Type == SignInType.SupplementSign);
        // The supplement spent one of the 2 cards.
        Assert.Equal(1, (await signIn.GetSignInfoAsync()).SupplementCards);
    }
}
