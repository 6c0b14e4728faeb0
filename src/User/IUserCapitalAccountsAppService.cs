/*
 * The signed-in user's side of the capital account: the balance, the paged bill, the paged
 * withdrawal history, and two ways to request a withdrawal. The last four members repeat the admin
 * service's signatures, so both services expose the same payout, provider-key lookup, batch-status
 * and balance-move steps. The paging types here are the user-side ones from User.Dto.
 */
using QuaviNia.XTime.Common.Enum.WeChat;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.User.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// The signed-in user's capital account: balance, bill, withdrawal requests, and capital income.
/// </summary>
public interface IUserCapitalAccountsAppService : IApplicationService
{
    Task<UserCapitalAccountsWithdrawalResponseDto> UserWithdrawalFunctionAsync(UserCapitalAccountsWithdrawalRequestDto input);

    /// <summary>
    /// A second withdrawal entry point with its own request and response types, separate from
    /// UserWithdrawalFunctionAsync.
    /// </summary>
    Task<UserWithdrawalResponseDto> UserWithdrawalAsync(UserWithdrawalRequestDto input);

    Task<PagedResultDto<UserWithdrawalPageResponseDto>> GetUserWithdrawalPageFunctionAsync(UserWithdrawalPageRequestDto input);

    Task<PagedResultDto<UserCapitalAccountsBillPageResponseDto>> GetUserUserCapitalAccountsBillFunctionAsync(UserCapitalAccountsBillPageRequestDto input);

    Task<UserCapitalAccountsResponseDto> GetUserCapitalAccountsFunctionAsync();

    Task<UserLoginProvidersDto> GetUserLoginsProviderKeysByAppConfig(Applications application, Guid userId);

    Task<WeChatPayBatchStatus> GetWeChatPayBatchStatus(string batchStatus);

    Task<UserCapitalAccountsMovableResponseDto> UserCapitalAccountsMovableFunctionAsync(UserCapitalAccountsMovableRequestDto input);
}
