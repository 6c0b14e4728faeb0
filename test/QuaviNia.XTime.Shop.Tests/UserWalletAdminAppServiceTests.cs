/*
 * Tests the admin wallet service against a shared ShopFixture. Each test has the fixture create a
 * pending withdrawal for a user bound to an openid, then signs in as a new admin id. It then calls
 * the service and checks the outcome two ways: through the service's page query, and by reading
 * UserWithdrawal and UserCommissions rows straight from the fixture. Rejection, approval and an
 * unknown id are covered.
 */
using Payments.Transfer;
using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto.Admin;
using UserWithdrawalPageRequestDto = QuaviNia.XTime.Shop.User.Dto.Admin.UserWithdrawalPageRequestDto;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Every class in ShopCollection shares one fixture, so xUnit runs them one after another and never
/// in parallel.
/// </summary>
[Collection(nameof(ShopCollection))]
public class UserWalletAdminAppServiceTests
{
    private readonly ShopFixture _fixture;
    private readonly IUserWalletAdminAppService _service;

    public UserWalletAdminAppServiceTests(ShopFixture fixture)
    {
        _fixture = fixture;
        _service = fixture.Get<IUserWalletAdminAppService>();
    }

    [Fact]
    public async Task Admin_pages_withdrawals_and_rejects_one()
    {
        var (userId, site, withdrawalId) = await _fixture.RequestWithdrawalAsync("openid-reject");
        using var _ = _fixture.SignIn(Guid.NewGuid());

        // The query is filtered to the site returned by the request, so Single expects only this
        // test's withdrawal among those in PendingAuditing.
        var page = await _service.GetUserWithdrawalPageAsync(new UserWithdrawalPageRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10, Status = UserWithdrawalStatus.PendingAuditing });
        var row = Assert.Single(page.Items);
        // The fixture's withdrawal is for 50 and records the requesting user as its creator, so
        // CreateId must equal userId.
        Assert.Equal((withdrawalId, 50M, "张三", userId), (row.Id, row.Capital, row.CreateName, row.CreateId.Value));

        Assert.True((await _service.ExamineUserWithdrawalAsync(withdrawalId, new UserWithdrawalExamineRequestDto { Status = UserWithdrawalExamineStatus.No })).Result);
        Assert.Equal(UserWithdrawalStatus.Reviewed, (await _fixture.ListAsync<UserWithdrawal>(x => x.Id == withdrawalId)).Single().Status);
        // Rejecting releases the held amount: PendingAuditingWithdraw drops back to 0 and the
        // withdrawal leaves the PendingAuditing page.
        Assert.Equal(0M, (await _fixture.ListAsync<UserCommissions>(x => x.UserId == userId)).Single().PendingAuditingWithdraw);
        Assert.Empty((await _service.GetUserWithdrawalPageAsync(new UserWithdrawalPageRequestDto { SiteCode = site, PageIndex = 1, PageSize = 10, Status = UserWithdrawalStatus.PendingAuditing })).Items);
    }

    [Fact]
    public async Task Approval_pays_the_withdrawal_out_to_the_users_WeChat_login()
    {
        var (_, _, withdrawalId) = await _fixture.RequestWithdrawalAsync("openid-approve");
        using var _ = _fixture.SignIn(Guid.NewGuid());

        Assert.True((await _service.ExamineUserWithdrawalAsync(withdrawalId, new UserWithdrawalExamineRequestDto { Status = UserWithdrawalExamineStatus.Yes })).Result);

        // Last() picks the transfer request the approval just sent to the registered
        // ITransferClient.
        var sent = _fixture.Get<ITransferClient>() is StandInTransferClient client ? client.Requests.Last() : null;
        Assert.Equal(("WeChatPay", "openid-approve", 50M), (sent.Channel, sent.Account, sent.Amount));
        var withdrawal = (await _fixture.ListAsync<UserWithdrawal>(x => x.Id == withdrawalId)).Single();
        // AuditStatus is 通过 even though the transfer ends as 转账失败, and the client's sub code is
        // kept in FailSubCode.
        Assert.Equal((AuditStatusEnum.通过, TransferStatusEnum.转账失败, "STAND_IN"), (withdrawal.AuditStatus.Value, withdrawal.TransferStatus.Value, withdrawal.FailSubCode));
    }

    [Fact]
    public async Task Examining_an_unknown_withdrawal_throws()
    {
        using var _ = _fixture.SignIn(Guid.NewGuid());
        // An unknown id makes the service throw rather than return a false Result.
        await Assert.ThrowsAsync<Volo.Abp.Domain.Entities.EntityNotFoundException>(() =>
            _service.ExamineUserWithdrawalAsync(Guid.NewGuid(), new UserWithdrawalExamineRequestDto { Status = UserWithdrawalExamineStatus.No }));
    }
}
