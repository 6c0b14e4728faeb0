/*
 * Admin-side filter and row shape for paging all users' withdrawals. The filter adds site, status
 * and a start-to-end date window on top of PagedRequestDto's paging, and each row describes one
 * withdrawal. IUserWalletAdminAppService takes and returns these types; the user-side types with
 * the same names live in User.Dto.
 */
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto.Admin;

public class UserWithdrawalPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public UserWithdrawalStatus? Status { get; set; }

    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }
}

public class UserWithdrawalPageResponseDto
{
    public Guid Id { get; set; }

    public decimal Capital { get; set; }

    public UserWithdrawalStatus Status { get; set; }

    public WithdrawalType Type { get; set; }

    public Guid? CreateId { get; set; }

    /// <summary>
    /// The requesting user's name.
    /// </summary>
    public string CreateName { get; set; }

    public DateTime CreateTime { get; set; }
}
