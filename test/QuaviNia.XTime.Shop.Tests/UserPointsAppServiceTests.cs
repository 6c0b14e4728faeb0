/*
 * Tests the signed-in user's points page and points total for one site. GivePointsAsync writes the
 * rows in one unit of work, each with its own CreateTime, so their order is fixed. The tests then
 * read them back by type and as a total. Only rows of type Member are counted, and an unknown site
 * code is reported as ParameterInvalid.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class UserPointsAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IUserPointsAppService _service;

    public UserPointsAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IUserPointsAppService>();
    }

    /// <summary>No job of this area earns points: the rows go in through the repository, a minute apart.</summary>
    private async Task<string> GivePointsAsync(Guid userId, params (int Add, int New, UserPointType Type)[] changes)
    {
        var site = await _fixture.CreateSiteAsync();
        // CompleteAsync saves the inserts before the service is asked to read them.
        using var unitOfWork = _fixture.Get<IUnitOfWorkManager>().Begin();
        // Rows start an hour back, so the later row is always the one with the later CreateTime.
        var start = DateTime.Now.AddHours(-1);
        for (var i = 0; i < changes.Length; i++)
        {
            await _fixture.Get<IUserPointsRepository>().InsertAsync(new UserPoints
            {
                SiteCode = site, UserId = userId, Type = changes[i].Type, AddPoints = changes[i].Add, NewPoints = changes[i].New, CreateTime = start.AddMinutes(i)
            });
        }

        await unitOfWork.CompleteAsync();
        return site;
    }

    /// <summary>
    /// A null type returns rows of every sign.
    /// </summary>
    private Task<ResponseData<Volo.Abp.Application.Dtos.PagedResultDto<GetUserPointResponseDto>>> PageAsync(string site, UserPointType? type) =>
        _service.GetUserPointPageAsync(new GetUserPointRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10, UserPointType = type });

    [Fact]
    public async Task My_points_page_by_type_and_total()
    {
        var userId = Guid.NewGuid();
        // Three Member rows: +50 to 50, -20 to 30, +30 to 60.
        var site = await GivePointsAsync(userId, (50, 50, UserPointType.Member), (-20, 30, UserPointType.Member), (30, 60, UserPointType.Member));
        using var _ = _fixture.SignIn(userId);

        var all = await PageAsync(site, null);
        Assert.Equal(ResponseStatus.Success, all.Status);
        // Newest first: 30, -20, 50.
        Assert.Equal(new[] { 30, -20, 50 }, all.Data.Items.Select(x => x.AddPoints));
        // Plus and Minus pick rows by the sign of AddPoints, even though the rows are stored as
        // Member. The test does not rely on the order, so it sorts.
        Assert.Equal(new[] { 50, 30 }, (await PageAsync(site, UserPointType.Plus)).Data.Items.Select(x => x.AddPoints).OrderDescending());
        Assert.Equal(-20, Assert.Single((await PageAsync(site, UserPointType.Minus)).Data.Items).AddPoints);

        var total = await _service.GetUserPointAsync();
        // Count is the latest balance, 60. TotalCount is the sum of gains, 50 + 30 = 80.
        Assert.Equal(60, total.Data.Count);
        Assert.Equal(80, total.Data.TotalCount);
    }

    [Fact]
    public async Task Only_member_points_count_and_an_unknown_site_is_ParameterInvalid()
    {
        var userId = Guid.NewGuid();
        // The second row is stored as Plus rather than Member, so neither the page nor the totals
        // count it.
        var site = await GivePointsAsync(userId, (10, 10, UserPointType.Member), (99, 109, UserPointType.Plus));
        using var _ = _fixture.SignIn(userId);

        Assert.Single((await PageAsync(site, null)).Data.Items);
        var total = await _service.GetUserPointAsync();
        Assert.Equal(10, total.Data.Count);
        Assert.Equal(10, total.Data.TotalCount);
        // An unknown site code comes back as ParameterInvalid rather than an empty page.
        Assert.Equal(ResponseStatus.ParameterInvalid, (await PageAsync("no-such-site", null)).Status);
    }
}
