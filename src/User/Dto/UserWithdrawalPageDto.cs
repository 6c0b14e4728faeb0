/*
 * User-side paging of the signed-in user's own withdrawals: a date window and a type filter go in,
 * and month groups come out, each holding that month's rows.
 */
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

public class UserWithdrawalPageRequestDto : PagedRequestDto
{
    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public WithdrawalType? Type { get; set; }
}

/// <summary>
/// The withdrawals of one month ("yyyy年MM月") on the page.
/// </summary>
public class UserWithdrawalPageResponseDto
{
    public string Date { get; set; }

    public List<UserWithdrawalInfoDto> WithdrawalList { get; set; }
}

/// <summary>
/// One row of a month group; Synopsis is the text stored on the withdrawal.
/// </summary>
public class UserWithdrawalInfoDto
{
    public Guid Id { get; set; }

    public decimal Capital { get; set; }

    public UserWithdrawalStatus Status { get; set; }

    public WithdrawalType Type { get; set; }

    public string Synopsis { get; set; }

    public DateTime CreateTime { get; set; }
}
