/*
 * Admin-side capital account operations: paying out a withdrawal, finding a user's login provider
 * keys for an application, and moving balance. All four signatures match those on
 * IUserCapitalAccountsAppService.
 */
using QuaviNia.XTime.Common.Enum.WeChat;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.User.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// Paying withdrawals out and freezing or unfreezing balance.
/// </summary>
public interface IUserCapitalAccountsAdminService : IApplicationService
{
    Task<UserCapitalAccountsWithdrawalResponseDto> UserWithdrawalFunctionAsync(UserCapitalAccountsWithdrawalRequestDto input);

    Task<UserLoginProvidersDto> GetUserLoginsProviderKeysByAppConfig(Applications application, Guid userId);

    /// <summary>
    /// Converts a WeChat Pay batch status string into the WeChatPayBatchStatus enum.
    /// </summary>
    Task<WeChatPayBatchStatus> GetWeChatPayBatchStatus(string batchStatus);

    Task<UserCapitalAccountsMovableResponseDto> UserCapitalAccountsMovableFunctionAsync(UserCapitalAccountsMovableRequestDto input);
}
