/*
 * Tests the signed-in user's shipping-address service: create, page, get, update and delete.
 * Failures come back as ResponseStatus values rather than exceptions, so every step asserts
 * Status. Each test creates its own site and signs in a fresh random user, so rows left by other
 * tests in the shared fixture never reach its counts. The tests cover the one-default rule,
 * NotFound for another user's address, NoLoggedIn for a signed-out caller, and paging.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class UserAddressesAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IUserAddressesAppService _service;

    public UserAddressesAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IUserAddressesAppService>();
    }

    /// <summary>
    /// Region ids, names and contact are fixed. Only the site, the street text and the default flag
    /// vary, and the street text is how tests pick rows back out of a page.
    /// </summary>
    private static UserAddressesCreateRequestDto NewAddress(string siteCode, string address, bool isDefault) => new()
    {
        SiteCode = siteCode, ProvinceId = 110000, ProvinceName = "北京市", CityId = 110100, CityName = "北京市",
        CountyId = 110105, CountyName = "朝阳区", Address = address, UserName = "张三", Mobile = "13800000000", IsDefault = isDefault
    };

    /// <summary>
    /// Asserts success before unwrapping, so a failed page fails the test here and not as a null
    /// reference. One page of 10 covers every test, since none makes more than three addresses.
    /// </summary>
    private async Task<List<UserAddressesPageResponseDto>> PageAsync(string siteCode, bool? isDefault = null)
    {
        var page = await _service.GetUserAddressesPageAsync(new UserAddressesPageRequestDto { SiteCode = siteCode, PageIndex = 1, PageSize = 10, IsDefault = isDefault });
        Assert.Equal(ResponseStatus.Success, page.Status);
        return page.Data.Items.ToList();
    }

    [Fact]
    public async Task Manage_my_shipping_addresses()
    {
        var site = await _fixture.CreateSiteAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());

        Assert.Equal(ResponseStatus.Success, (await _service.CreateUserAddressesAsync(NewAddress(site, "建国路1号", true))).Status);
        // Both addresses are created as default. The page below shows that the second one took the
        // flag from the first.
        Assert.Equal(ResponseStatus.Success, (await _service.CreateUserAddressesAsync(NewAddress(site, "南京东路2号", true))).Status);

        var addresses = await PageAsync(site);
        Assert.Equal(2, addresses.Count);
        Assert.False(addresses.Single(a => a.Address == "建国路1号").IsDefault);
        var second = addresses.Single(a => a.Address == "南京东路2号");
        Assert.True(second.IsDefault);

        var got = await _service.GetUserAddressesAsync(second.Id);
        Assert.Equal(ResponseStatus.Success, got.Status);
        Assert.Equal(site, got.Data.SiteCode);
        Assert.Equal("13800000000", got.Data.Mobile);

        // After the delete, get reports NotFound and the page drops from two rows to one.
        Assert.Equal(ResponseStatus.Success, (await _service.DeleteUserAddressesAsync(second.Id)).Status);
        Assert.Equal(ResponseStatus.NotFound, (await _service.GetUserAddressesAsync(second.Id)).Status);
        Assert.Single(await PageAsync(site));
    }

    [Fact]
    public async Task Signed_out_caller_gets_NoLoggedIn_and_nothing_is_saved()
    {
        var site = await _fixture.CreateSiteAsync();
        // SignIn(null) leaves no current user, so every call reports NoLoggedIn.
        using (_fixture.SignIn(null))
        {
            var page = await _service.GetUserAddressesPageAsync(new UserAddressesPageRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10 });
            Assert.Equal(ResponseStatus.NoLoggedIn, page.Status);
            Assert.Equal(ResponseStatus.NoLoggedIn, (await _service.CreateUserAddressesAsync(NewAddress(site, "建国路1号", true))).Status);
            Assert.Equal(ResponseStatus.NoLoggedIn, (await _service.GetUserAddressesAsync(Guid.NewGuid())).Status);
        }
    }

    [Fact]
    public async Task Another_users_address_is_NotFound_and_left_unchanged()
    {
        var site = await _fixture.CreateSiteAsync();
        // The id is kept outside the first scope so that a second user can aim at it.
        Guid theirs;
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            await _service.CreateUserAddressesAsync(NewAddress(site, "建国路1号", true));
            theirs = (await PageAsync(site)).Single().Id;
        }

        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // Get, update and delete on another user's id all report NotFound. The empty page
            // shows the second user cannot see it.
            Assert.Equal(ResponseStatus.NotFound, (await _service.GetUserAddressesAsync(theirs)).Status);
            Assert.Equal(ResponseStatus.NotFound, (await _service.UpdateUserAddressesAsync(theirs, NewAddress(site, "改了", false))).Status);
            Assert.Equal(ResponseStatus.NotFound, (await _service.DeleteUserAddressesAsync(theirs)).Status);
            Assert.Empty(await PageAsync(site));
        }
    }

    [Fact]
    public async Task Update_to_default_clears_the_others_and_update_without_it_leaves_them()
    {
        var site = await _fixture.CreateSiteAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        await _service.CreateUserAddressesAsync(NewAddress(site, "A", true));
        await _service.CreateUserAddressesAsync(NewAddress(site, "B", false));
        var b = (await PageAsync(site)).Single(x => x.Address == "B").Id;

        // Updating B to default clears A's flag.
        await _service.UpdateUserAddressesAsync(b, NewAddress(site, "B2", true));
        var addresses = await PageAsync(site);
        Assert.True(addresses.Single(x => x.Address == "B2").IsDefault);
        Assert.False(addresses.Single(x => x.Address == "A").IsDefault);

        // Updating B without the flag drops B's default and does not restore A's, so no address is
        // left as default.
        await _service.UpdateUserAddressesAsync(b, NewAddress(site, "B3", false));
        Assert.All(await PageAsync(site), x => Assert.False(x.IsDefault));
    }

    [Fact]
    public async Task Page_checks_the_site_filters_the_default_and_pages_from_one()
    {
        var site = await _fixture.CreateSiteAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // Three addresses, of which only C is default.
        foreach (var address in new[] { "A", "B", "C" })
        {
            await _service.CreateUserAddressesAsync(NewAddress(site, address, address == "C"));
        }

        // An unknown site code is rejected with NotFound before any paging.
        var unknownSite = await _service.GetUserAddressesPageAsync(new UserAddressesPageRequestDto { SiteCode = "no-such-site", PageIndex = 1, PageSize = 10 });
        Assert.Equal(ResponseStatus.NotFound, unknownSite.Status);

        Assert.Equal("C", Assert.Single(await PageAsync(site, isDefault: true)).Address);
        // isDefault false returns all three, so false does not filter to non-default rows.
        Assert.Equal(3, (await PageAsync(site, isDefault: false)).Count);

        // Page 2 with size 2 over 3 rows: TotalCount stays 3 and one row is left.
        var second = await _service.GetUserAddressesPageAsync(new UserAddressesPageRequestDto { SiteCode = site, PageIndex = 2, PageSize = 2 });
        Assert.Equal(3, second.Data.TotalCount);
        Assert.Single(second.Data.Items);
        // PageIndex 0 is treated as page 1, giving the first two rows.
        var belowOne = await _service.GetUserAddressesPageAsync(new UserAddressesPageRequestDto { SiteCode = site, PageIndex = 0, PageSize = 2 });
        Assert.Equal(2, belowOne.Data.Items.Count);
    }
}
