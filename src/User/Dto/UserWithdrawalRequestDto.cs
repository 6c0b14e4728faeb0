using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// A withdrawal request of the signed-in user, made through an application client.
/// </summary>
public class UserWithdrawalRequestDto
{
    public decimal Amount { get; set; }

    public Guid ClientId { get; set; }

    public string SiteCode { get; set; }

    public WithdrawalType WithdrawalType { get; set; }
}

/// <summary>
/// Result is true when the request was recorded.
/// </summary>
public class UserWithdrawalResponseDto
{
    public bool Result { get; set; }
}
