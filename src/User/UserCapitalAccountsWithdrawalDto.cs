using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User.Dto;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A payout request. Step 1 records a withdrawal of WithdrawalAmount; step 2 pays the approved withdrawal Id
/// (with its UserWithdrawalNumber) out through Payment, Amount to Payee/Account. The admin review also sets
/// the capital-movement fields.
/// </summary>
public class UserCapitalAccountsWithdrawalRequestDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public decimal WithdrawalAmount { get; set; }

    public decimal WithdrawalActualAmount { get; set; }

    public int Step { get; set; }

    public PaymentEnum Payment { get; set; }

    public string UserWithdrawalNumber { get; set; }

    public string Payee { get; set; }

    public string Account { get; set; }

    public decimal Amount { get; set; }

    public string SiteCode { get; set; }

    public Guid ClientId { get; set; }

    public decimal FrozenCapital { get; set; }

    public UserCapitalAccountMovableType MovableType { get; set; }

    public CapitalType Type { get; set; }

    public WithdrawalType WithdrawalType { get; set; }

    public bool FromAudit { get; set; }
}

public class UserCapitalAccountsWithdrawalResponseDto
{
    /// <summary>
    /// Step 1: the next step needs the user's payment password.
    /// </summary>
    public bool NeedPassword { get; set; }

    public UserWithdrawalDto UserCapitalAccountsWithdrawal { get; set; }

    /// <summary>
    /// Step 2: the transfer's answer code, 1 when accepted.
    /// </summary>
    public int ResponseTransferAlipayUserCode { get; set; }
}
