/*
 * The request has no fields, so whose commission is read comes from the caller's sign-in, not from
 * input. The response gives withdrawable, pending and total commission, member counts for the
 * first and second level, and a transaction total for the first level only.
 */
namespace QuaviNia.XTime.Shop.Shop.Dto.ShopDistribution;

/// <summary>
/// The signed-in salesperson's commission totals and members.
/// </summary>
public class ShopDistributionUserCommissionRequestDto
{
}

public class ShopDistributionUserCommissionResponseDto
{
    public decimal WithdrawalCommission { get; set; }

    public decimal WithdrawalPendingCommission { get; set; }

    public decimal TotalCommission { get; set; }

    public int FirstDistributionNum { get; set; }

    public decimal FirstDistributionTotalTransactionAmount { get; set; }

    public int SecondDistributionNum { get; set; }
}
