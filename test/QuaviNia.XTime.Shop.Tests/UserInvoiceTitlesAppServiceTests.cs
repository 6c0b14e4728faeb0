/*
 * Tests the signed-in user's saved invoice titles: create, update, set default, read, delete and
 * filtered paging. Results come back as Result flags. A signed-out caller gets an
 * AbpAuthorizationException instead of a status. Another user's title reads as an empty object and
 * every change to it returns false.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using Volo.Abp.Authorization;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class UserInvoiceTitlesAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IUserInvoiceTitlesAppService _service;

    public UserInvoiceTitlesAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IUserInvoiceTitlesAppService>();
    }

    /// <summary>
    /// The tax invoice type is always Ordinary and the title type defaults to Company.
    /// </summary>
    private static CreateUserInvoiceTitleRequestDto NewTitle(string siteCode, string title, string taxpayerNo, InvoiceTitleType type = InvoiceTitleType.Company) => new()
    {
        SiteCode = siteCode, TaxInvoiceType = TaxInvoiceType.Ordinary, InvoiceTitleType = type, Title = title, TaxpayerNo = taxpayerNo
    };

    /// <summary>
    /// Every filter is optional, and null leaves it unapplied.
    /// </summary>
    private Task<Volo.Abp.Application.Dtos.PagedResultDto<UserInvoiceTitlesPageResponseDto>> PageAsync(string siteCode, string keyword = null, InvoiceTitleType? type = null, bool? isDefault = null) =>
        _service.UserInvoiceTitlesPageAsync(new UserInvoiceTitlesPageRequestDto { SiteCode = siteCode, PageIndex = 1, PageSize = 10, Keyword = keyword, InvoiceTitleType = type, IsDefault = isDefault });

    [Fact]
    public async Task Manage_my_invoice_titles()
    {
        var site = await _fixture.CreateSiteAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());

        Assert.True((await _service.CreateUserInvoiceTitleAsync(NewTitle(site, "示例科技有限公司", "911100001"))).Result);
        var id = Assert.Single((await PageAsync(site)).Items).Id;

        var update = new UpdateUserInvoiceTitleRequestDto { InvoiceTitleType = InvoiceTitleType.Company, Title = "示例网络有限公司", TaxpayerNo = "911100002" };
        Assert.True((await _service.UpdateUserInvoiceTitleAsync(id, update)).Result);
        // The default flag has its own call; the update DTO does not carry it.
        Assert.True((await _service.UserInvoiceTitleIsDefaultAsync(id, new UserInvoiceTitleIsDefaultRequestDto { IsDefault = true })).Result);

        var title = await _service.UserInvoiceTitleAsync(id);
        Assert.Equal("示例网络有限公司", title.Title);
        // The update carried no TaxInvoiceType, yet the title is still Ordinary, so the update
        // leaves that field as it was.
        Assert.Equal(TaxInvoiceType.Ordinary, title.TaxInvoiceType);
        Assert.True(title.IsDefault);

        Assert.True((await _service.DeleteUserInvoiceTitleAsync(id)).Result);
        Assert.Empty((await PageAsync(site)).Items);
    }

    [Fact]
    public async Task Page_filters_by_keyword_type_and_default_newest_first()
    {
        var site = await _fixture.CreateSiteAsync();
        using var _ = _fixture.SignIn(Guid.NewGuid());
        await _service.CreateUserInvoiceTitleAsync(NewTitle(site, "甲公司", "111"));
        await _service.CreateUserInvoiceTitleAsync(NewTitle(site, "乙", "222", InvoiceTitleType.Personal));
        var first = (await PageAsync(site, keyword: "甲")).Items.Single().Id;
        await _service.UserInvoiceTitleIsDefaultAsync(first, new UserInvoiceTitleIsDefaultRequestDto { IsDefault = true });

        // The title created last comes first.
        Assert.Equal("乙", (await PageAsync(site)).Items.First().Title);
        // The keyword also matches the taxpayer number, not only the title.
        Assert.Equal("乙", Assert.Single((await PageAsync(site, keyword: "222")).Items).Title);
        Assert.Equal("乙", Assert.Single((await PageAsync(site, type: InvoiceTitleType.Personal)).Items).Title);
        Assert.Equal("甲公司", Assert.Single((await PageAsync(site, isDefault: true)).Items).Title);
        // An unknown site gives an empty page rather than an error.
        Assert.Equal(0, (await PageAsync("no-such-site")).TotalCount);
    }

    [Fact]
    public async Task Another_users_title_is_not_found_and_a_signed_out_caller_is_refused()
    {
        var site = await _fixture.CreateSiteAsync();
        Guid theirs;
        using (_fixture.SignIn(Guid.NewGuid()))
        {
            await _service.CreateUserInvoiceTitleAsync(NewTitle(site, "甲公司", "111"));
            theirs = (await PageAsync(site)).Items.Single().Id;
        }

        using (_fixture.SignIn(Guid.NewGuid()))
        {
            // Reading another user's title gives a response with a null Title, not an exception.
            Assert.Null((await _service.UserInvoiceTitleAsync(theirs)).Title);
            Assert.False((await _service.UpdateUserInvoiceTitleAsync(theirs, new UpdateUserInvoiceTitleRequestDto { Title = "改" })).Result);
            Assert.False((await _service.DeleteUserInvoiceTitleAsync(theirs)).Result);
            Assert.False((await _service.UserInvoiceTitleIsDefaultAsync(theirs, new UserInvoiceTitleIsDefaultRequestDto { IsDefault = true })).Result);
        }

        using (_fixture.SignIn(null))
        {
            // Without a user, the page call throws instead of returning a result.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => PageAsync(site));
        }
    }
}
