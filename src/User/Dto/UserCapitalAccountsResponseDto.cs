namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// The user's capital, the part of it that cannot be withdrawn, and the withdrawable rest.
/// </summary>
public class UserCapitalAccountsResponseDto
{
    public decimal Capital { get; set; }

    public decimal CapitalNonWithdrawal { get; set; }

    public decimal CapitalWithdrawal { get; set; }
}
