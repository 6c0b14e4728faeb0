/*
 * Drives one BaoFu merchant account through its whole life against the shared shop fixture. A
 * configuration row is written for a fresh member id, and the account is opened. A notify from
 * BaoFu is then simulated by posting a form into a fake HttpContext and reading back what the
 * service writes. After a valid notify stores the contract number, the account is modified and
 * found in the admin page, and each step is checked through the service or straight in the
 * database.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Service;
using QuaviNia.XTime.Shop.Service.Dto.Admin;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// BaoFu merchant accounts: opened pending, decided by BaoFu's open notify, queried, changed and listed.
/// </summary>
[Collection(nameof(ShopCollection))]
public class BfAccountAdminServiceTests
{
    private readonly ShopFixture _fixture;

    public BfAccountAdminServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
    }

    [Fact]
    public async Task An_account_opened_pending_gets_its_contract_from_the_notify()
    {
        // The member id is eleven characters, 'M' plus the first ten hex digits of a new Guid, so
        // this run's rows are unlikely to meet those of other tests sharing the fixture's
        // database.
        var member = "M" + Guid.NewGuid().ToString("N")[..10];
        // OpenAsync looks the member and terminal up in this configuration row. The 'none' member
        // below has no such row and throws.
        await _fixture.InsertAsync(new BfAccountConfig { MemberId = member, TerminalId = "T1", Config = "{\"ApiUrl\":\"https://baofu.standin/account\",\"CerFileName\":\"bf.cer\"}" });
        var accounts = _fixture.Get<IBfAccountAdminService>();
        var request = new BfAccountCreateRequestDto { MemberId = member, TerminalId = "T1", AccType = 1, CustomerName = "李雷", CertificateNo = "110101199001011234", CertificateType = "ID" };

        using var _ = _fixture.SignIn(Guid.NewGuid());
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => accounts.OpenAsync(new BfAccountCreateRequestDto { MemberId = "none", TerminalId = "T1" }));
        // With a known member but no CardNo, opening is refused with Result false rather than an
        // exception.
        Assert.False((await accounts.OpenAsync(request)).Result);
        request.CardNo = "6222000011112222";
        var opened = await accounts.OpenAsync(request);
        Assert.True(opened.Result);
        var query = await accounts.QueryAsync(opened.RegisterId);
        // Right after opening, the registration reads state '2' with an empty contract number. The
        // notify below is what fills them in.
        Assert.Equal(("2", ""), (query.State, query.ContractNo));

        var accessor = _fixture.Get<IHttpContextAccessor>();
        // Plays BaoFu's callback. The form field data_content is the only input, and the response
        // body is swapped for a MemoryStream so the answer can be read back. The context is
        // cleared afterwards so no later call sees it. The call blocks on the task because this
        // local function is synchronous.
        string Notify(string dataContent)
        {
            accessor.HttpContext = new DefaultHttpContext();
            accessor.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
            accessor.HttpContext.Request.Form = new FormCollection(new Dictionary<string, StringValues> { ["data_content"] = dataContent });
            accessor.HttpContext.Response.Body = new MemoryStream();
            accounts.OpenNotifyAsync(opened.RegisterId.ToString()).GetAwaiter().GetResult();
            var answer = Encoding.UTF8.GetString(((MemoryStream)accessor.HttpContext.Response.Body).ToArray());
            accessor.HttpContext = null;
            return answer;
        }

        // A data_content that is not valid Base64 gets an empty answer, not an exception.
        Assert.Equal("", Notify("not-base64"));
        // The accepted payload is Base64 of UTF-8 JSON carrying the LoginNo read back by
        // QueryAsync, a contract number unique to this member, and State '1'.
        Assert.Equal("OK", Notify(Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"LoginNo\":\"" + query.LoginNo + "\",\"ContractNo\":\"CN-" + member + "\",\"State\":\"1\"}"))));
        Assert.Equal("CN-" + member, (await _fixture.ListAsync<BfMerchantRegister>(x => x.Id == opened.RegisterId)).Single().ContractNo);
        Assert.Equal("1", (await accounts.QueryAsync(opened.RegisterId)).State);

        // ModifyAsync returns the contract number that the notify stored, and it writes the new
        // card number to the registration row.
        Assert.Equal("CN-" + member, (await accounts.ModifyAsync(new BfAccountModifyRequestDto { RegisterId = opened.RegisterId, CardNo = "6222000033334444", BankName = "CCB" })).ContractNo);
        Assert.Equal("6222000033334444", (await _fixture.ListAsync<BfMerchantRegister>(x => x.Id == opened.RegisterId)).Single().CardNo);
        await Assert.ThrowsAsync<DataNotExistsErrorException>(() => accounts.ModifyAsync(new BfAccountModifyRequestDto { RegisterId = Guid.NewGuid() }));
        var page = await accounts.GetPageAsync(new BfAccountCreatePageRequestDto { MemberId = member, PageIndex = 1, PageSize = 10 });
        // TotalCount is cast to int so that the tuple compares equal to the literal 1.
        Assert.Equal((1, "CN-" + member), ((int)page.TotalCount, page.Items.Single().ContractNo));
    }
}
