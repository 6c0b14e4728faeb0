using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// A salesperson's income, withdrawals and consumption in sum and by month.
/// </summary>
public class DistributionUserStatisticsInfo : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    /// <summary>The income that counts for the salesperson's performance.</summary>
    public decimal CalculableTotalIncome { get; set; }

    public decimal TotalIncome { get; set; }

    public decimal TotalWithdraw { get; set; }

    public decimal TotalWithdrawAmountThisMonth { get; set; }

    public decimal TotalWithdrawAmountLastMonth { get; set; }

    public decimal TotalConsumption { get; set; }

    public decimal TotalConsumptionAmountThisMonth { get; set; }

    public decimal TotalConsumptionAmountLastMonth { get; set; }
}
