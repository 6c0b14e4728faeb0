/*
 * Admin listing and review of users' withdrawals. The request and row types are the Admin DTOs
 * imported here, not the user-side types that share their names.
 */
using QuaviNia.XTime.Shop.User.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// The admin's review of users' withdrawal requests.
/// </summary>
public interface IUserWalletAdminAppService : IApplicationService
{
    Task<PagedResultDto<UserWithdrawalPageResponseDto>> GetUserWithdrawalPageAsync(UserWithdrawalPageRequestDto input);

    Task<UserWithdrawalExamineResponseDto> ExamineUserWithdrawalAsync(Guid id, UserWithdrawalExamineRequestDto input);
}
