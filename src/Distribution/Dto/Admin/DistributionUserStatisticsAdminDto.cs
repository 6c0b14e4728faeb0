/*
 * Carries the admin's requests and answers for salespeople's performance. A filtered, paged query
 * returns rows that put together a salesperson's team, inviter chain, invite counts and income.
 * One salesperson's statistics hold the same income, withdrawal and consumption totals as the
 * stored record.
 */
using QuaviNia.XTime.Shop.User.Enum;

namespace QuaviNia.XTime.Shop.Distribution.Dto.Admin;

/// <summary>
/// A page of a site's salespeople with their performance, by status, name and team name.
/// </summary>
public class DistributionUserStatiticsInfoPageRequestDto
{
    public string SiteCode { get; set; }

    public DistributionUserStatus? Status { get; set; }

    public string Name { get; set; }

    public string GroupName { get; set; }

    /// <summary>
    /// 1-based.
    /// </summary>
    public int PageIndex { get; set; }

    public int PageSize { get; set; }
}

/// <summary>
/// One row of the performance page: the salesperson's identity and team, their inviter and the
/// chain's first inviter, their invite counts and their income.
/// </summary>
public class DistributionUserStatisticsPageResponseDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string Name { get; set; }

    public string PhoneNumber { get; set; }

    public string GroupName { get; set; }

    public Guid? InviterId { get; set; }

    public Guid? RootInviterId { get; set; }

    /// <summary>
    /// Income that counts toward performance, kept apart from TotalIncome below.
    /// </summary>
    public decimal CalculableTotalIncome { get; set; }

    public int TotalInvitedCount { get; set; }

    public int TotalSuccessInvitedCount { get; set; }

    public int TotalTransInvitedCount { get; set; }

    public decimal TotalIncome { get; set; }
}

/// <summary>
/// A salesperson's income, withdrawals and consumption in sum and by month.
/// </summary>
public class DistributionUserStatisticsDto
{
    /// <summary>
    /// Has the same fields as the stored statistics record, so a field added there needs adding
    /// here too.
    /// </summary>
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public decimal CalculableTotalIncome { get; set; }

    public decimal TotalIncome { get; set; }

    public decimal TotalWithdraw { get; set; }

    public decimal TotalWithdrawAmountThisMonth { get; set; }

    public decimal TotalWithdrawAmountLastMonth { get; set; }

    public decimal TotalConsumption { get; set; }

    public decimal TotalConsumptionAmountThisMonth { get; set; }

    public decimal TotalConsumptionAmountLastMonth { get; set; }
}
