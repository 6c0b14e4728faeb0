using System.ComponentModel.DataAnnotations;
using QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// The sign-in rules, for signed-in admins: list them, or replace them all.
/// </summary>
public interface IShopSignInRulesAdminAppService : IApplicationService
{
    Task<List<GetSignInRulesResponseDto>> GetSignInRulesAsync([Required] string SiteCode);

    Task<SignInRulesResponseDto> SignInRulesAsync(SignInRulesRequestDto input);
}
