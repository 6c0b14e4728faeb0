/*
 * Tests the admin capital-account service: the staged withdrawal payout and moving booked income
 * between frozen and withdrawable. Failures surface as UserFriendlyException whose Message is an
 * XTimeErrorCodes value, read back through FailsWithAsync. Wallets are funded by booking income
 * through the user-facing app service. The payout test first goes through the fixture's withdrawal
 * request and the wallet admin's approval. It then drives the transfer client registered in the
 * container, which can be told to accept and keeps every request it receives.
 */
using Payments.Transfer;
using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Common.Error;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Shop.User.Dto.Admin;
using RedLockNet;
using Volo.Abp;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Shop.Tests;

[Collection(nameof(ShopCollection))]
public class UserCapitalAccountsAdminServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IUserCapitalAccountsAdminService _service;

    public UserCapitalAccountsAdminServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IUserCapitalAccountsAdminService>();
    }

    /// <summary>
    /// Inserts both an identity user and a domain user for a new id, then books income under site
    /// "s", with frozen as the part not yet withdrawable.
    /// </summary>
    private async Task<Guid> WalletAsync(decimal income, decimal frozen = 0M)
    {
        var userId = Guid.NewGuid();
        await _fixture.InsertAsync(new IdentityUser(userId));
        await _fixture.InsertAsync(new Domain.Users.Users(userId) { Name = "张三" });
        await _fixture.Get<IUserCapitalAccountsAppService>().UserCapitalAccountsMovableFunctionAsync(
            new UserCapitalAccountsMovableRequestDto { UserId = userId, SiteCode = "s", Capital = income, FrozenCapital = frozen });
        return userId;
    }

    /// <summary>
    /// Returns the exception's message. The test fails if nothing, or some other exception, is
    /// thrown.
    /// </summary>
    private async Task<string> FailsWithAsync(Func<Task> call) => (await Assert.ThrowsAsync<UserFriendlyException>(call)).Message;

    [Fact]
    public async Task Pay_out_an_approved_withdrawal_to_Alipay()
    {
        var (userId, _, withdrawalId) = await _fixture.RequestWithdrawalAsync("openid-alipay");
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // The withdrawal must be approved before step 2 will pay it out.
        await _fixture.Get<IUserWalletAdminAppService>().ExamineUserWithdrawalAsync(withdrawalId, new UserWithdrawalExamineRequestDto { Status = UserWithdrawalExamineStatus.Yes });
        var number = (await _fixture.ListAsync<UserWithdrawal>(x => x.Id == withdrawalId)).Single().UserWithdrawalNumber;
        // The withdrawal number is deliberately wrong first. The refusal shows step 2 compares it
        // with the stored row's number.
        var request = new UserCapitalAccountsWithdrawalRequestDto
        {
            Id = withdrawalId, UserId = userId, Step = 2, Payment = PaymentEnum.支付宝, WithdrawalAmount = 50M, Amount = 50M,
            UserWithdrawalNumber = "W-wrong", Payee = "张三", Account = "zhangsan@example.com"
        };
        Assert.Equal(XTimeErrorCodes.UserWithdrawalCodeDoesNotMatch, await FailsWithAsync(() => _service.UserWithdrawalFunctionAsync(request)));

        request.UserWithdrawalNumber = number;
        // The concrete client is needed to switch acceptance and to read the recorded requests.
        var client = (StandInTransferClient)_fixture.Get<ITransferClient>();
        client.AcceptTransfers(true);
        // The finally turns acceptance back off, so later tests in the shared fixture see refused
        // transfers again.
        try
        {
            Assert.Equal(1, (await _service.UserWithdrawalFunctionAsync(request)).ResponseTransferAlipayUserCode);
        }
        finally
        {
            client.AcceptTransfers(false);
        }

        // The last recorded transfer goes out on the "Alipay" channel with the payee account and
        // 50.
        Assert.Equal(("Alipay", "zhangsan@example.com", 50M), (client.Requests.Last().Channel, client.Requests.Last().Account, client.Requests.Last().Amount));
        // After a payout the row sits in 正在打款. Repeating the same payout then fails with
        // UserWithdrawalIsEmpty, so a row already in transfer is not paid twice.
        Assert.Equal(TransferStatusEnum.正在打款, (await _fixture.ListAsync<UserWithdrawal>(x => x.Id == withdrawalId)).Single().TransferStatus);
        Assert.Equal(XTimeErrorCodes.UserWithdrawalIsEmpty, await FailsWithAsync(() => _service.UserWithdrawalFunctionAsync(request)));
    }

    [Fact]
    public async Task Step_one_records_the_requested_amount_with_a_capped_fee()
    {
        var userId = await WalletAsync(5000M);
        using var _ = _fixture.SignIn(userId);

        // Step 1 records the requested amount with a fee: 1000 gives a fee of 10 and 990 paid out.
        var small = (await _service.UserWithdrawalFunctionAsync(new UserCapitalAccountsWithdrawalRequestDto { Id = Guid.NewGuid(), UserId = userId, Step = 1, WithdrawalAmount = 1000M })).UserCapitalAccountsWithdrawal;
        Assert.Equal((1000M, 990M, 10M), (small.Capital, small.ActualAmount, small.ChargeAmount));
        // 3000 would be 30 at the same rate, but the fee is 25, so it is capped. This larger
        // request also asks for a password and gets a withdrawal number.
        var large = await _service.UserWithdrawalFunctionAsync(new UserCapitalAccountsWithdrawalRequestDto { Id = Guid.NewGuid(), UserId = userId, Step = 1, WithdrawalAmount = 3000M });
        Assert.True(large.NeedPassword);
        Assert.Equal((3000M, 25M), (large.UserCapitalAccountsWithdrawal.Capital, large.UserCapitalAccountsWithdrawal.ChargeAmount));
        Assert.False(string.IsNullOrEmpty(large.UserCapitalAccountsWithdrawal.UserWithdrawalNumber));
    }

    [Fact]
    public async Task Payout_refuses_bad_requests_and_a_held_lock()
    {
        var userId = await WalletAsync(100M);
        using var _ = _fixture.SignIn(userId);
        UserCapitalAccountsWithdrawalRequestDto Request(int step, decimal amount, PaymentEnum payment = PaymentEnum.支付宝) =>
            new() { Id = Guid.NewGuid(), UserId = userId, Step = step, WithdrawalAmount = amount, Payment = payment };

        // With 100 in the wallet, 101 is too much. Step 3 is unknown. Payment value 9 matches no
        // PaymentEnum member. Step 2 for a fresh Id finds no withdrawal row.
        Assert.Equal(XTimeErrorCodes.UserWithdrawalInsufficientBalance, await FailsWithAsync(() => _service.UserWithdrawalFunctionAsync(Request(1, 101M))));
        Assert.Equal(XTimeErrorCodes.UserWithdrawalStepIsEmpty, await FailsWithAsync(() => _service.UserWithdrawalFunctionAsync(Request(3, 10M))));
        Assert.Equal(XTimeErrorCodes.UserWithdrawalPaymentIsEmpty, await FailsWithAsync(() => _service.UserWithdrawalFunctionAsync(Request(2, 10M, (PaymentEnum)9))));
        Assert.Equal(XTimeErrorCodes.UserWithdrawalIsEmpty, await FailsWithAsync(() => _service.UserWithdrawalFunctionAsync(Request(2, 10M))));

        var held = Request(1, 10M);
        // The lock key is the request Id as text, held for 20 seconds. A payout for that Id is
        // turned away as busy, and await using releases the lock afterwards.
        await using (await _fixture.Get<IDistributedLockFactory>().CreateLockAsync($"{held.Id}", TimeSpan.FromSeconds(20)))
        {
            Assert.Equal(XTimeErrorCodes.NetworkBusyPleaseTryAgainLater, await FailsWithAsync(() => _service.UserWithdrawalFunctionAsync(held)));
        }
    }

    [Fact]
    public async Task Freeze_and_unfreeze_the_income_booked_by_the_shop()
    {
        // Starts with 120 booked, of which 20 is frozen, leaving 100 withdrawable.
        var userId = await WalletAsync(120M, frozen: 20M);
        using var _ = _fixture.SignIn(userId);
        UserCapitalAccountsMovableRequestDto Move(UserCapitalAccountsMovableEnum movable, decimal amount) =>
            new() { UserId = userId, UserCapitalAccountsMovable = movable, AmountPermitted = amount };

        // Freezing 30 leaves 100 - 30 = 70 withdrawable. Unfreezing 10 gives 80, with 40 still
        // frozen of the 120 total.
        Assert.Equal(70M, (await _service.UserCapitalAccountsMovableFunctionAsync(Move(UserCapitalAccountsMovableEnum.Frozen, 30M))).UserCapitalAccountsAmountPermitted);
        Assert.Equal(80M, (await _service.UserCapitalAccountsMovableFunctionAsync(Move(UserCapitalAccountsMovableEnum.Movable, 10M))).UserCapitalAccountsAmountPermitted);
        var account = await _fixture.Get<IUserCapitalAccountsAppService>().GetUserCapitalAccountsFunctionAsync();
        Assert.Equal((120M, 40M, 80M), (account.Capital, account.CapitalNonWithdrawal, account.CapitalWithdrawal));

        // Unfreezing 41 exceeds the 40 frozen, and freezing 81 exceeds the 80 withdrawable, so
        // both fail with the insufficient-balance code.
        Assert.Equal(XTimeErrorCodes.UserWithdrawalInsufficientBalance, await FailsWithAsync(() => _service.UserCapitalAccountsMovableFunctionAsync(Move(UserCapitalAccountsMovableEnum.Movable, 41M))));
        Assert.Equal(XTimeErrorCodes.UserWithdrawalInsufficientBalance, await FailsWithAsync(() => _service.UserCapitalAccountsMovableFunctionAsync(Move(UserCapitalAccountsMovableEnum.Frozen, 81M))));
    }
}
