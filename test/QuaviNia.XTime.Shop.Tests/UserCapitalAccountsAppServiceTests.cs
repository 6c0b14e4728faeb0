/*
 * Tests the user-facing capital account: the balance summary, the monthly bill, withdrawal
 * requests and their listing. IncomeAsync books brokerage income through the movable function,
 * where Capital is the whole amount and FrozenCapital the part of it not yet withdrawable.
 * NewUserAsync inserts only the domain user row. The withdrawal test also needs a UserCommissions
 * row for the site, which is where the pending amount is recorded.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class UserCapitalAccountsAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IUserCapitalAccountsAppService _service;

    public UserCapitalAccountsAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IUserCapitalAccountsAppService>();
    }

    private Task IncomeAsync(Guid userId, decimal capital, decimal frozen = 0M) =>
        _service.UserCapitalAccountsMovableFunctionAsync(new UserCapitalAccountsMovableRequestDto
        {
            UserId = userId, SiteCode = "s", Capital = capital, FrozenCapital = frozen, Type = CapitalType.Into,
            ChanngeType = CapitalChanngeType.Income, MovableType = UserCapitalAccountMovableType.Brokerage, Synopsis = "商城分销佣金"
        });

    private async Task<Guid> NewUserAsync()
    {
        var userId = Guid.NewGuid();
        await _fixture.InsertAsync(new Domain.Users.Users(userId) { Name = "张三" });
        return userId;
    }

    [Fact]
    public async Task My_capital_account_and_monthly_bill()
    {
        var userId = await NewUserAsync();
        using var _ = _fixture.SignIn(userId);
        // A user with no bookings reads a balance of 0 rather than an error.
        Assert.Equal(0M, (await _service.GetUserCapitalAccountsFunctionAsync()).Capital);

        // 70 with 30 frozen, then 30 more: the total is 100, 30 is not withdrawable and 70 is
        // withdrawable.
        await IncomeAsync(userId, 70M, frozen: 30M);
        await IncomeAsync(userId, 30M);

        var account = await _service.GetUserCapitalAccountsFunctionAsync();
        Assert.Equal((100M, 30M, 70M), (account.Capital, account.CapitalNonWithdrawal, account.CapitalWithdrawal));

        // The bill groups entries by the month of SearchTime, labelled with that format. Each
        // entry records old and new balance: 0 to 70, then 70 to 100.
        var bill = await _service.GetUserUserCapitalAccountsBillFunctionAsync(new UserCapitalAccountsBillPageRequestDto { PageIndex = 1, PageSize = 10, SearchTime = DateTime.Now });
        var month = Assert.Single(bill.Items);
        Assert.Equal(DateTime.Now.ToString("yyyy年MM月"), month.Date);
        Assert.Equal(100M, month.Income);
        Assert.Equal(new[] { (70M, 0M, 70M), (30M, 70M, 100M) }, month.DetailedList.OrderBy(x => x.NewCapital).Select(x => (x.AddCapital, x.OldCapital, x.NewCapital)));

        // A month with no bookings returns no items.
        var lastMonth = await _service.GetUserUserCapitalAccountsBillFunctionAsync(new UserCapitalAccountsBillPageRequestDto { PageIndex = 1, PageSize = 10, SearchTime = DateTime.Now.AddMonths(-1) });
        Assert.Empty(lastMonth.Items);
    }

    [Fact]
    public async Task Request_a_withdrawal_and_list_my_withdrawals()
    {
        var userId = await NewUserAsync();
        var site = await _fixture.CreateSiteAsync();
        await _fixture.InsertAsync(new UserCommissions { UserId = userId, SiteCode = site });
        using var _ = _fixture.SignIn(userId);
        await IncomeAsync(userId, 100M, frozen: 30M);

        var request = new UserWithdrawalRequestDto { Amount = 80M, ClientId = Guid.NewGuid(), SiteCode = site, WithdrawalType = WithdrawalType.Commission };
        // 80 exceeds the 70 withdrawable and zero is refused. 50 is accepted, and the comment
        // below covers the repeat.
        Assert.False((await _service.UserWithdrawalAsync(request)).Result);
        request.Amount = 0M;
        Assert.False((await _service.UserWithdrawalAsync(request)).Result);
        request.Amount = 50M;
        Assert.True((await _service.UserWithdrawalAsync(request)).Result);
        // 50 of the 70 is pending, so a second 50 is more than is left.
        Assert.False((await _service.UserWithdrawalAsync(request)).Result);

        // The accepted 50 is held as PendingAuditingWithdraw on the commission row.
        Assert.Equal(50M, (await _fixture.ListAsync<UserCommissions>(x => x.UserId == userId)).Single().PendingAuditingWithdraw);
        var page = await _service.GetUserWithdrawalPageFunctionAsync(new UserWithdrawalPageRequestDto { PageIndex = 1, PageSize = 10 });
        // The page groups withdrawals. One group holds the single request, which is pending audit
        // with a synopsis the service supplies.
        var withdrawal = Assert.Single(Assert.Single(page.Items).WithdrawalList);
        Assert.Equal((50M, UserWithdrawalStatus.PendingAuditing, "悦动生活用户佣金提现"), (withdrawal.Capital, withdrawal.Status, withdrawal.Synopsis));
        Assert.Equal(userId, (await _fixture.ListAsync<UserWithdrawal>(x => x.Id == withdrawal.Id)).Single().UserId);

        // A start after the end yields nothing; the dates are not swapped.
        var reversed = await _service.GetUserWithdrawalPageFunctionAsync(new UserWithdrawalPageRequestDto { PageIndex = 1, PageSize = 10, StartDate = DateTime.Now, EndDate = DateTime.Now.AddDays(-1) });
        Assert.Empty(reversed.Items);
        // A start and end both set to today still find today's request, so the end date covers the
        // whole day.
        var today = await _service.GetUserWithdrawalPageFunctionAsync(new UserWithdrawalPageRequestDto { PageIndex = 1, PageSize = 10, StartDate = DateTime.Today, EndDate = DateTime.Today });
        Assert.Equal(1, today.TotalCount);
    }
}
