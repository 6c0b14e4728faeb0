/*
 * Tests the activity-page admin and public services against the shared fixture. Each test seeds
 * goods, then creates one page under a fresh tenant. The admin test drives update, status change,
 * copy, channel-filtered listing and deletion of that page. The public test reads the same page
 * with no sign-in. Which tenant is signed in, or named in the request header, decides whether a
 * page id is found at all.
 */
using Microsoft.AspNetCore.Http;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class ShopActivityPageAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IShopActivityPageAdminAppService _admin;

    public ShopActivityPageAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _admin = fixture.Get<IShopActivityPageAdminAppService>();
    }

    /// <summary>
    /// Seeds a site and channel, creates one page under a new tenant and returns its id. The tenant
    /// is fresh, so the tenant filter matches exactly the page just created, which Single relies
    /// on.
    /// </summary>
    private async Task<(GoodsSeed Seed, Guid Tenant, Guid PageId)> PageAsync()
    {
        var seed = await GoodsSeed.CreateAsync(_fixture);
        var tenant = Guid.NewGuid();
        // This sign-in ends with the method, so callers must sign in to the returned tenant again
        // before touching the page.
        using var _ = _fixture.SignIn(Guid.NewGuid(), tenant);
        Assert.True((await _admin.CreateShopActivityPageAsync(new CreateShopActivityPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, Name = "双十二", Code = "d12", Config = "{}", Status = 1, Type = 1, Sort = 5 })).Result);
        return (seed, tenant, (await _fixture.ListAsync<ActivityPage>(x => x.TenantId == tenant)).Single().Id);
    }

    [Fact]
    public async Task Admin_pages_creates_changes_copies_and_deletes_activity_pages_of_its_tenant()
    {
        var (seed, tenant, id) = await PageAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid(), tenant);
        var request = new GetShopActivityPageRequestDto { SiteCode = seed.Site, ChannelCode = seed.Channel, PageIndex = 1, PageSize = 10 };

        Assert.True((await _admin.UpdateShopActivityPageAsync(id, new UpdateShopActivityPageRequestDto { Name = "返场", Code = "d12", Status = 1, Type = 1, Sort = 6 })).Result);
        Assert.True((await _admin.UpdateShopActivityPageStatusAsync(id, new UpdateShopActivityPageStatusRequestDto { Status = 2 })).Result);
        // The copy keeps the new name and status 2, which is why the status-2 listing below
        // returns two pages of the same name.
        Assert.True((await _admin.CopyShopActivityPageAsync(id)).Result);
        var info = await _admin.GetShopActivityPageInfoAsync(id);
        Assert.Equal(("返场", 2, 6), (info.Name, info.Status, info.Sort));
        var otherChannel = new Channels { Code = "h5-" + seed.Channel };
        await _fixture.InsertAsync(otherChannel);
        // This page has status 2 on another channel of the same site, and must stay out of the
        // channel-filtered list.
        Assert.True((await _admin.CreateShopActivityPageAsync(new CreateShopActivityPageRequestDto { SiteCode = seed.Site, ChannelCode = otherChannel.Code, Name = "H5", Code = "h5", Config = "{}", Status = 2, Type = 1, Sort = 1 })).Result);
        request.Status = 2;
        Assert.Equal(new[] { "返场", "返场" }, (await _admin.GetShopActivityPageAsync(request)).Items.Select(x => x.Name));

        using (_fixture.SignIn(Guid.NewGuid(), Guid.NewGuid()))
        {
            // Under a different tenant the page is not found, and the info comes back without a
            // name rather than throwing.
            Assert.Null((await _admin.GetShopActivityPageInfoAsync(id)).Name);
        }

        Assert.True((await _admin.DeleteShopActivityPageAsync(id)).Result);
        // Deleting the same id a second time reports false.
        Assert.False((await _admin.DeleteShopActivityPageAsync(id)).Result);
        // After the original is deleted, only the copy is left in the status-2 list of the
        // channel, and an unknown channel code counts none.
        Assert.Equal(1, (await _admin.GetShopActivityPageAsync(request)).TotalCount);
        request.ChannelCode = "nope";
        Assert.Equal(0, (await _admin.GetShopActivityPageAsync(request)).TotalCount);
    }

    [Fact]
    public async Task Anyone_views_an_activity_page_in_the_tenant_of_the_request_header()
    {
        var (_, tenant, id) = await PageAsync();
        var accessor = _fixture.Get<IHttpContextAccessor>();
        var service = _fixture.Get<IShopActivityPagePublicAppService>();
        try
        {
            // A bare context carries no tenant header, so the lookup finds no page.
            accessor.HttpContext = new DefaultHttpContext();
            Assert.Null((await service.GetShopActivityPageInfoAsync(id)).Name);
            accessor.HttpContext.Request.Headers["__tenant"] = tenant.ToString();
            Assert.Equal("双十二", (await service.GetShopActivityPageInfoAsync(id)).Name);
        }
        finally
        {
            // The accessor is shared through the fixture, so the context is cleared even when an
            // assertion fails, and later tests do not see this header.
            accessor.HttpContext = null;
        }
    }
}
